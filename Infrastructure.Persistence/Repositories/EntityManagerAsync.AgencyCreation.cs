/*
 * Creates a collection agency record and returns its agency code in the response Message.
 * Duplicate names are rejected first. The code is then either derived from the newest existing
 * numeric code or taken from the caller, in which case it must be non-empty and unused. Failures
 * are reported through Message and Succeeded rather than thrown, and any exception is logged and
 * turned into a generic failure response.
 */
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Enums;
using Application.Exceptions;
using Application.Interfaces;
using Application.Models.AutoRegPaymentNotification;
using Application.Models.Token;
using Application.Queries;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Domain.DataBaseEntities;
using Dapper;
using Serilog;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        public async Task<Response<string>> CreateAgency(CreateAgencyCommand request)
        {
            Response<string> response = new();

            try
            {
                // Only the agency name is checked for duplicates here; a repeated ShortName is not
                // rejected.
                var agencyExist = await _context.CollectionAgencys.AnyAsync((x) => string.Equals(x.AgencyName, request.AgencyName));

                if (agencyExist)
                {
                    response.Message = "This Agency name already exist";
                    response.Succeeded = false;
                }
                else
                {
                    CollectionAgency agency = new()
                    {
                        AgencyName = request.AgencyName,
                        ShortName = request.ShortName,
                        CreatedDate = DateTime.Now,
                        IsActive = true,
                        IsBIR = false,
                        isInternal = request.IsExternalParty == false,
                        MerchantCode = _appSettings.MerchantCode,
                        CreatedBy = "RevenueCompanion",
                    };
                    // The mode is matched by comparing string forms, so any mode other than
                    // AUTO_GENERATE takes the caller-supplied code path.
                    if (request.Mode.ToString() == AgencyRevenueCreationModeEnum.AUTO_GENERATE.ToString())
                    {
                        // This starts from the row with the highest AgencyId rather than the
                        // highest code, because stored codes need not be numeric.
                        var lastItem = await _context.CollectionAgencys.OrderByDescending(x => x.AgencyId)
                                                       .Select(x => new { x.AgencyCode, x.AgencyId }).FirstOrDefaultAsync();
                        // agencyCode defaults to 0, so an empty table yields the code "0".
                        decimal agencyCode = default;
                        var code = lastItem?.AgencyCode;
                        var previousId = lastItem?.AgencyId ?? 0;
                        var codeFound = false;

                        if (lastItem != null)
                        {
                            while (true)
                            {
                                // For example, a latest code of "105" gives "106". If the latest
                                // code is "ABC" and the one before it is "42", the result is "43".
                                // A decimal code such as "12.5" becomes "13.5".
                                if (decimal.TryParse(code, out agencyCode))
                                {
                                    agencyCode++;
                                    codeFound = true;
                                    break;
                                }

                                // Each pass fetches the row with the next lower AgencyId than the
                                // last one seen, so the walk moves strictly backward and ends at
                                // the start of the table.
                                var  item = await _context.CollectionAgencys.OrderByDescending(x => x.AgencyId).Select(x => new { x.AgencyCode, x.AgencyId }).Where(x => x.AgencyId < previousId).FirstOrDefaultAsync();
                                // When no earlier code is numeric, the walk stops here and the
                                // new code is "0", as for an empty table.
                                if (item == null)
                                {
                                    break;
                                }
                                previousId = item.AgencyId;
                                code = item.AgencyCode;
                            }
                        }
                        agency.AgencyCode = agencyCode.ToString();
                    }
                    else
                    {
                        // In caller-supplied mode, a null or empty code returns early before
                        // anything is added to the context.
                        if (string.IsNullOrEmpty(request.AgencyCode))
                        {
                            response.Message = "Kindly provide an agency code for this mode";
                            response.Succeeded = false;

                            return response;
                        }

                        // The uniqueness check is an exact equality match against existing codes.
                        if (await _context.CollectionAgencys.AnyAsync(x => x.AgencyCode == request.AgencyCode))
                        {
                            response.Message = "This agency code already exist, kindly try another one";
                            response.Succeeded = false;

                            return response;
                        }

                        agency.AgencyCode = request.AgencyCode;
                    }

                    await _context.CollectionAgencys.AddAsync(agency);
                    // Only a positive result from SaveChangeAsync counts as success. The new code
                    // goes back in Message, and Data is left unset.
                    if (await _context.SaveChangeAsync() > 0)
                    {
                        response.Message = agency.AgencyCode;
                        response.Succeeded = true;
                    }
                    else
                    {
                        response.Message = "Agency was not created";
                        response.Succeeded = false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller sees a generic error text
                // with Data cleared.
                Log.Error(ex.Message, "An error has occurred on EntityManagerAsync, Create Agency");
                response.Message = "An error occurred while creating the agency";
                response.Succeeded = false;
                response.Data = null;
            }

            return response;
        }
    }
}
