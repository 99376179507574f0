/*
 * Creates a collection revenue or moves an existing one to another agency, and reports the outcome
 * in a string response instead of throwing. When a destination agency code is given, the method
 * looks the revenue up by its code: it reassigns an existing revenue to that agency, or creates a
 * new one under it. Without a destination code, it rejects a duplicate name or code, resolves the
 * agency from the request's agency code, and then saves a new revenue. That revenue's code is
 * either taken from the request or generated from the latest numeric code on record.
 */
using Application;
using Application.Commands;
using Application.Enums;
using Application.Interfaces;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync: IEntityManager
    {
        /// <summary>
        /// To be used for create
        /// </summary>
        public async Task<Response<string>> CreateRevenue(CreateRevenueCommand request)
        {
            // Each branch below sets Message and Succeeded itself; on success Message carries the
            // revenue code rather than Data.
            var response = new Response<string>();
            try
            {
                //when the revenue with its connecting agency already exist then update it instead of creating new revenue
                if (!string.IsNullOrEmpty(request.DestinationAgencyCode))
                {
                    // On this destination-agency path the name and code duplicate checks further
                    // down are not run, so a matching code means reassign rather than reject.
                    var existingRevenue = await _context.CollectionRevenues.FirstOrDefaultAsync(x => x.RevenueCode == request.RevenueCode);
                    if (existingRevenue != null)
                    {
                        // An unknown destination agency is refused with the same message as the
                        // create path below, and the revenue stays where it is.
                        var newAgency = await _context.CollectionAgencys.FirstOrDefaultAsync(a => a.AgencyCode == request.DestinationAgencyCode);
                        if (newAgency is null)
                        {
                            response.Message = $"This Destination Agency Code '{request.DestinationAgencyCode}' does not exist";
                            response.Succeeded = false;
                            return response;
                        }
                        // Only the agency link changes; the name, flags and creation fields of the
                        // stored revenue are kept.
                        existingRevenue.AgencyId = newAgency.AgencyId;
                        _context.CollectionRevenues.Update(existingRevenue);
                        await _context.SaveChangeAsync();

                        // The requested code is returned, which equals the stored code because the
                        // revenue was found by that code.
                        response.Message = request.RevenueCode;
                        response.Succeeded = true;
                        response.Data = null;
                    }
                    else
                    {
                        //get agency code id
                        var destinationAgency = await _context.CollectionAgencys.FirstOrDefaultAsync(a => a.AgencyCode == request.DestinationAgencyCode);
                        // This lookup repeats the one in the reassign branch, and a missing agency
                        // yields the same message; here the method falls through to the final
                        // return.
                        if (destinationAgency is null)
                        {
                            response.Message = $"This Destination Agency Code '{request.DestinationAgencyCode}' does not exist";
                            response.Succeeded = false;
                        }
                        else
                        {
                            // The new revenue takes the request's code as is, with no generation
                            // step, and isInternal is the inverse of IsExternalParty.
                            var newRevenue = new CollectionRevenue
                            {
                                RevenueName = request.RevenueName,
                                AgencyId = destinationAgency.AgencyId,
                                CreatedDate = DateTime.Now,
                                IsActive = true,
                                IsBIR = false,
                                CreatedBy = "RevenueCompanion",
                                isInternal = !request.IsExternalParty,
                                RevenueCode = request.RevenueCode
                            };

                            await _context.CollectionRevenues.AddAsync(newRevenue);
                            // A save that writes no rows is reported as a failure, not as an
                            // exception.
                            if (await _context.SaveChangeAsync() > 0)
                            {
                                response.Message = newRevenue.RevenueCode;
                                response.Succeeded = true;
                            }
                            else
                            {
                                response.Message = "Revenue was not created";
                                response.Succeeded = false;
                            }
                        }
                    }

                }

                else if (await _context.CollectionRevenues.AnyAsync(x => x.RevenueName.Equals(request.RevenueName)))
                {
                    // Name matching is exact equality in the query, so any looser match depends on
                    // the database collation.
                    response.Message = "This Revenue name already exist";
                    response.Succeeded = false;
                }

                else if (!string.IsNullOrEmpty(request.RevenueCode) && await _context.CollectionRevenues.AnyAsync(x => string.Equals(x.RevenueCode, request.RevenueCode)))
                {
                    response.Message = "This Revenue code already exist, please try another one";
                    response.Succeeded = false;
                }

                else
                {
                    //get agency code id
                    var agency = await _context.CollectionAgencys.FirstOrDefaultAsync(x => x.AgencyCode == request.AgencyCode);
                    // The agency is resolved from AgencyCode, not DestinationAgencyCode, which is
                    // empty on this path.
                    if (agency is null)
                    {
                        response.Message = "The agency is invalid, please choose a valid agency with an approved agency code";
                        response.Succeeded = false;
                        response.Data = null;
                 
                    }
                    else
                    {
                        var revenue = new CollectionRevenue
                        {
                            RevenueName = request.RevenueName,
                            AgencyId = agency.AgencyId,
                            CreatedDate = DateTime.Now,
                            IsActive = true,
                            IsBIR = false,
                            CreatedBy = "RevenueCompanion",
                            isInternal = !request.IsExternalParty,
                        };
                        //if mode is auto, generate revenue number
                        if(request.Mode.ToString() == AgencyRevenueCreationModeEnum.AUTO_GENERATE.ToString())
                        {
                            // The mode check just above compares enum names as text; this counter
                            // stays 0 when no revenue exists yet, so the first generated code is
                            // "1".
                            decimal latestRevenueCode = default;
                            long previousId = 0;
                            //get the latest Revenue code
                            var currentRevenueCode = await _context.CollectionRevenues.OrderByDescending(x => x.RevenueId).Select(x => new { x.RevenueCode, x.RevenueId }).FirstOrDefaultAsync();

                            // Rows are read newest first by RevenueId. For example, if row 10 has
                            // code "ABC" and row 9 has "41", the loop skips row 10 and the new
                            // code becomes "42".
                            if(currentRevenueCode != null)
                            {
                                var revenueCode = currentRevenueCode.RevenueCode;
                                previousId = currentRevenueCode.RevenueId;
                                // TryParse fails on null, empty or non-numeric codes, and each
                                // failure moves one row further back. A decimal code such as
                                // "41.5" parses, so the new code would be "42.5".
                                while(!decimal.TryParse(revenueCode, out latestRevenueCode))
                                {
                                    //if the revenue code was not in the number format
                                    //from the last code, take the first code less than the last RevenueId
                                    currentRevenueCode = await _context.CollectionRevenues.OrderByDescending(x => x.RevenueId).Select(x => new { x.RevenueCode, x.RevenueId }).Where(x => x.RevenueId < previousId).FirstOrDefaultAsync();
                                    // If no earlier row exists, the counter stays at zero, so
                                    // the new code is "1".
                                    if (currentRevenueCode == null)
                                    {
                                        break;
                                    }
                                    // previousId must advance with each row read, or the next
                                    // query would return the same row again and the loop would not
                                    // end.
                                    previousId = currentRevenueCode.RevenueId;
                                    revenueCode = currentRevenueCode.RevenueCode;
                                }

                            }
                            //increment for the new revenueCode
                            revenue.RevenueCode = (++latestRevenueCode).ToString();
                        }
                        else
                        {
                            // In any mode other than auto-generate a code must be supplied, and
                            // the method returns before anything is added.
                            if (string.IsNullOrEmpty(request.RevenueCode))
                            {
                                response.Message = "Kindly provide an Revenue code for this mode";
                                response.Succeeded = false;
                                return response;
                            }
                            revenue.RevenueCode = request.RevenueCode;

                        }



                        // The revenue is added and saved only here, after every check above has
                        // passed.
                        await _context.CollectionRevenues.AddAsync(revenue);
                        if (await _context.SaveChangeAsync() > 0)
                        {
                            response.Message = revenue.RevenueCode;
                            response.Succeeded = true;
                        }
                        else
                        {
                            response.Message = "Revenue was not created";
                            response.Succeeded = false;
                        }
                    }

                }

            }
            
            catch (Exception exception)
            {
                // Any exception in the steps above, including database errors, is logged and
                // turned into a generic failure, so the caller never sees it.
                Log.Error(exception.Message, "An error has occurred on EntityManagerAsync, Create Revenue");
                response.Message = "An error occurred while creating the Revenue";
                response.Succeeded = false;
                response.Data = null;
            }
            
            // Branches that did not return early reach this point with the Message and Succeeded
            // values they set.
            return response;
        }
    }
}
