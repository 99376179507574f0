/*
 * Sends unsent road-worthiness tax records to an external VIS service, one HTTP post per record,
 * and marks them as sent when VIS accepts them or replies that they are already posted. Settings
 * come from _appSettings, rows are read and updated through _context, and posts go through
 * _genericHttpClientHandlerService with a SHA-512 hash of the bearer value. A successful push
 * writes the sent flag, a push time and the VIS reply to every row that shares the record's
 * TransactionRefNo. The returned MessageClass carries the status and message of the last record
 * handled, or of the first null response, which stops the loop.
 */
using Application;
using Application.Interfaces;
using Application.Interfaces.Repositories;
using Application.MessageHandler;
using Application.Models.RoadTaxesRequests;
using Application.Models.VehicleRoadServices;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.Helpers;
using Infrastructure.Shared.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace WebApi.Services
{
    public partial class ServiceScheduler
    {
        public async Task<MessageClass> PushAutoRegRoadWorthinessBackLogRecordToVISOnlyOneTime()
        {
            try
            {
                Log.Information($"Push AutoReg RoadWorthiness Backlog Transactions To VIS started successfully. {DateTime.UtcNow}");
                MessageClass returnee = new ();
                var pushTransactionsToVIS = new List<RoadTaxesRecord>();
                var requestBody = string.Empty;


                // When the setting converts to false, the method returns Success without querying
                // or posting anything. An exception thrown here is outside the inner try, so the
                // outer catch rethrows it.
                if (!Convert.ToBoolean(_appSettings.VISNotificationRequire))
                {
                    returnee.StatusId = Status.Success.ToInt();
                    returnee.StatusMessage = $"Push AutoReg RoadWorthiness Backlog Transactions to VIS Service is not activated for this Merchant. {DateTime.UtcNow}";
                    Log.Information($"{JsonConvert.SerializeObject(returnee.StatusMessage)}");

                    return returnee;
                }

                try
                {
                    // Distinct runs over the projected columns, so rows that are identical in
                    // every selected column are posted once. Take(100) keeps the newest 100 by
                    // IssueDate, and older unsent rows are left for another call.
                    var transactions = await _context.RoadTaxesRecords
                        .Where(x => x.IsSentToVIS == false && x.RevenueCode == _appSettings.RoadWorthenessRevenueCode)
                        .Select(x => new { x.VehicleMake, x.VehicleModel, x.VehicleEngineNo, x.VehicleChasisNo, x.Name, x.Address, x.VehicleColor, x.ExpiryDate, x.IssueDate, x.PaymentRefNumber, x.TransactionRefNo, x.VehicleNo, x.Phone, x.VehicleType, x.TransactionTypeName, x.Amount, x.EngineCapacity })
                        .Distinct()
                        .OrderByDescending(x => x.IssueDate)
                        .Take(100)
                        .ToListAsync().ConfigureAwait(false);
                    // An empty backlog counts as Success, not Failed.
                    if (!transactions.Any())
                    {
                        returnee.StatusId = Status.Success.ToInt();
                        returnee.StatusMessage = $"No AutoReg RoadWorthiness Backlog Record(s) to push VIS Database as at - {DateTime.Now}";
                        Log.Information(returnee.StatusMessage);

                        return returnee;
                    }


                    // The hash is computed once and sent with every post in the loop.
                    var hashvalue = _appSettings.VISBearer.Trim().CreateSHA512();
                    Log.Information($"This is the BaseUrl - {_appSettings.VISServiceUrl} & HashSHA512Bearer generated.");


                    foreach (var item in transactions)
                    {
                        // Registration center and payment status are fixed values. Every other
                        // field comes from the projected row or the configured state name.
                        AutoRegVehicleDetails autoRegVehicleDetails = new AutoRegVehicleDetails();
                        autoRegVehicleDetails.VehicleMake = item.VehicleMake;
                        autoRegVehicleDetails.VehicleModel = item.VehicleModel;
                        autoRegVehicleDetails.EngineNumber = item.VehicleEngineNo;
                        autoRegVehicleDetails.ChassisNumber = item.VehicleChasisNo;
                        autoRegVehicleDetails.OwnerName = item.Name;
                        autoRegVehicleDetails.OwnerAddress = item.Address;
                        autoRegVehicleDetails.VehicleColor = item.VehicleColor;
                        autoRegVehicleDetails.StateOfRegistration = _appSettings.StateName;
                        autoRegVehicleDetails.ExpiryDate = item.ExpiryDate;
                        autoRegVehicleDetails.IssueDate = item.IssueDate;
                        autoRegVehicleDetails.PaymentReference = item.PaymentRefNumber;
                        autoRegVehicleDetails.ReferenceNumber = item.TransactionRefNo;
                        autoRegVehicleDetails.Registration_Number = item.VehicleNo;
                        autoRegVehicleDetails.Owner_Phone_number = item.Phone;
                        autoRegVehicleDetails.Vehicle_Type = item.VehicleType;
                        autoRegVehicleDetails.Registration_Center = "Central Registry, Sample Town.";
                        autoRegVehicleDetails.ServiceType = item.TransactionTypeName;
                        autoRegVehicleDetails.PaymentStatus = "1";
                        autoRegVehicleDetails.PaymentAmount = Convert.ToString(item.Amount);
                        autoRegVehicleDetails.EngineCapacity = item.EngineCapacity;

                        var response = await _genericHttpClientHandlerService.PostAsync<AutoRegVehicleDetails, VISResponse>($"{_appSettings.VISServiceUrl}{AppConstants.VISServiceMethod}", autoRegVehicleDetails, hashvalue);

                        // A null response ends the whole run with Failed. Records flagged earlier
                        // in the loop keep their flag, because each one was already saved.
                        if (response is null)
                        {
                            returnee.StatusId = Status.Failed.ToInt();
                            returnee.StatusMessage = $"Sorry, your request to push this {autoRegVehicleDetails.Registration_Number} Back Log record to VIS can not be process this time. VIS Service is down. Kindly try later.";
                            return returnee;
                        }
                        else if (response.status)
                        {
                            // Rows are reloaded by TransactionRefNo so that every stored row of
                            // the transaction is flagged, including rows that Distinct merged into
                            // one post.
                            pushTransactionsToVIS = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();
                            // All rows of one transaction share a single local push time, while
                            // the log lines use UTC.
                            var pushDate = DateTime.Now;
                            foreach (var pushTransaction in pushTransactionsToVIS)
                            {
                                returnee.StatusId = Status.Success.ToInt();
                                returnee.StatusMessage = response.message;
                                pushTransaction.IsSentToVIS = true;
                                pushTransaction.SentToVISOn = pushDate;
                                pushTransaction.VISResponseMsg = returnee.StatusMessage;
                                // Saving inside the loop writes each row as it is changed. A
                                // failure partway leaves the earlier rows saved.
                                await _context.SaveChangeAsync();
                            }
                            Log.Information($"RequestBody {requestBody} | ResponseBody - {returnee.StatusMessage}");
                        }
                        else
                        {
                            pushTransactionsToVIS = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();

                            // The match is exact and case-sensitive. A reply worded any other way
                            // leaves the rows unsent and sets a Failed status with the reply's
                            // message.
                            if (!response.status && response.message == "Transaction already Posted")
                            {
                                var pushDate = DateTime.Now;
                                foreach (var pushTransaction in pushTransactionsToVIS)
                                {
                                    returnee.StatusId = Status.Success.ToInt();
                                    returnee.StatusMessage = response.message;
                                    pushTransaction.IsSentToVIS = true;
                                    pushTransaction.SentToVISOn = pushDate;
                                    pushTransaction.VISResponseMsg = returnee.StatusMessage;
                                    await _context.SaveChangeAsync();
                                }
                                Log.Information($"RequestBody {requestBody} | ResponseBody - {returnee.StatusMessage}");
                            }
                            else
                            {
                                // A rejected record only sets Failed, and the loop moves on. For
                                // example, if record A is rejected and record B is then accepted,
                                // the method returns Success with B's message.
                                returnee.StatusId = Status.Failed.ToInt();
                                returnee.StatusMessage = response.message;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the query, a post or a save lands here. It ends the loop
                    // and comes back as a Failed result with the output text instead of being
                    // thrown. Rows saved before the exception stay flagged as sent.
                    var output = ex.Output();

                    returnee.StatusId = Status.Failed.ToInt();
                    returnee.StatusMessage = output;
                    Log.Fatal($"Push AutoReg RoadWorthiness Backlog Records to VIS Service was not successful for this request {requestBody} With this fault - {returnee.StatusMessage}");
                }

                // The status returned here is whatever the last handled record, or the exception
                // handler, left in returnee.
                return returnee;
            }
            catch (Exception)
            {
                // Only code outside the inner try can reach this catch, such as the start log or
                // the settings check. The bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
