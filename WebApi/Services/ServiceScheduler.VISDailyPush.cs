/*
 * Sends today's unsent road-worthiness records to the VIS service and marks them as sent. PushData
 * checks a settings switch, loads at most 100 distinct matching rows created today and posts each
 * one with a SHA-512 bearer value. A positive reply, or the "Transaction already Posted" reply,
 * sets IsSentToVIS, SentToVISOn and VISResponseMsg on every row sharing that TransactionRefNo. A
 * null reply stops the run at once. Any exception is turned into a Failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Shared.Services;
using Serilog;
using Application.Models.RoadTaxesRequests;
using Infrastructure.Shared.Helpers;
using Application;
using Newtonsoft.Json;
using Domain.Entities;
using static System.Linq.Queryable;
using Infrastructure.Persistence.Contexts;
using Hangfire;
using Hangfire.SqlServer;
using Microsoft.EntityFrameworkCore;

namespace WebApi.Services
{
    public partial class ServiceScheduler
    {

        /// <summary>
        /// Returns a MessageClass whose status and message come from the last record handled. Rows
        /// saved before an early return or an exception stay marked as sent.
        /// </summary>
        public async Task<MessageClass> PushData()
        {
            Log.Information("Push AutoReg RoadWorthiness To VIS started successfully. " + DateTime.UtcNow);
            var result = new MessageClass();
            var recordsForReference = new List<RoadTaxesRecord>();
            var request = string.Empty;
            // When the VISNotificationRequire setting converts to false, the method returns OK
            // without querying the database or calling VIS.
            if (!Convert.ToBoolean(_appSettings.VISNotificationRequire))
            {
                result.StatusId = (int)StatusType.OK;
                result.StatusMessage = $"Push AutoReg RoadWorthiness Transactions to VIS Service is not activated for this Merchant. {DateTime.UtcNow}";
                Log.Information(JsonConvert.SerializeObject(result.StatusMessage));
                return result;
            }

            try
            {
                // Formatting today's date and parsing it back gives midnight at the start of the
                // current day.
                var today = Convert.ToDateTime(DateTime.Today.ToString("yyyy MM dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                // Midnight of the next day plus one tick. With the strict `<` below, a row created
                // exactly at next midnight also falls inside the window.
                var tomorrow = Convert.ToDateTime(DateTime.Today.ToString("yyyy MM dd", System.Globalization.DateTimeFormatInfo.InvariantInfo)).AddDays(1).AddTicks(1);
                // Only rows that are unsent, carry the configured revenue code and were created
                // today are selected. Distinct merges rows whose projected fields are all equal.
                // Taking the 100 newest by IssueDate limits one run, so on a day with 250 such
                // rows three runs are needed to reach them all.
                var records = await _context.RoadTaxesRecords.Where(a => a.IsSentToVIS == false && a.RevenueCode == _appSettings.RoadWorthenessRevenueCode
                && a.DateCreated >= today && a.DateCreated < tomorrow)
                    .Select(x => new
                    {
                        x.VehicleMake,
                        x.VehicleModel,
                        x.VehicleEngineNo,
                        x.VehicleChasisNo,
                        x.Name,
                        x.Address,
                        x.VehicleColor,
                        x.ExpiryDate,
                        x.IssueDate,
                        x.PaymentRefNumber,
                        x.TransactionRefNo,
                        x.VehicleNo,
                        x.Phone,
                        x.VehicleType,
                        x.TransactionTypeName,
                        x.Amount,
                        x.EngineCapacity,
                    }).Distinct().OrderByDescending(x => x.IssueDate).Take(100).ToListAsync().ConfigureAwait(false);

                // An empty batch is reported as OK, not as a failure.
                if (!records.Any())
                {
                    result.StatusId = (int)StatusType.OK;
                    result.StatusMessage = $"No AutoReg RoadWorthiness Record(s) to push VIS Database as at - {DateTime.Now}";
                    Log.Information(result.StatusMessage);
                    return result;
                }
                // The trimmed bearer setting is hashed once and the same value is reused for every
                // post in the loop.
                var HashSHA512Bearer = _appSettings.VISBearer.Trim().CreateSHA512();
                Log.Information($"This is the BaseUrl - {_appSettings.VISServiceUrl}");

                foreach (var item in records)
                {
                    // Fields come from the projected row. The state name comes from settings,
                    // while registration centre and payment status are fixed, and the amount is
                    // sent as a string.
                    var postingRequestDetails = new AutoRegVehicleDetails
                    {
                        VehicleMake = item.VehicleMake,
                        VehicleModel = item.VehicleModel,
                        EngineNumber = item.VehicleEngineNo,
                        ChassisNumber = item.VehicleChasisNo,
                        OwnerName = item.Name,
                        OwnerAddress = item.Address,
                        VehicleColor = item.VehicleColor,
                        StateOfRegistration = _appSettings.StateName,
                        ExpiryDate = item.ExpiryDate,
                        IssueDate = item.IssueDate,
                        PaymentReference = item.PaymentRefNumber,
                        ReferenceNumber = item.TransactionRefNo,
                        Registration_Number = item.VehicleNo,
                        Owner_Phone_number = item.Phone,
                        Vehicle_Type = item.VehicleType,
                        Registration_Center = "Central Office, Sample Town.",
                        ServiceType = item.TransactionTypeName,
                        PaymentStatus = "1",
                        PaymentAmount = Convert.ToString(item.Amount),
                        EngineCapacity = item.EngineCapacity
                    };
                    // The URL is the configured base address followed by the VIS method constant.
                    var visResponse = await _genericHttpClientHandlerService.PostAsync<AutoRegVehicleDetails, VISResponse>(_appSettings.VISServiceUrl + AppConstants.VISServiceMethod, postingRequestDetails, HashSHA512Bearer);
                    // A null reply is treated as the service being unavailable. The method returns
                    // Failed immediately, so the remaining records in the batch stay unsent until
                    // a later run.
                    if (visResponse == null)
                    {
                        result.StatusId = (int)StatusType.Failed;
                        result.StatusMessage = $"Sorry, your request to push this {postingRequestDetails.Registration_Number} record to VIS can not be process this time. VIS Service is down. Kindly try later.";
                        return result;
                    }
                    if (visResponse.status)
                    {
                        // Every row with this TransactionRefNo is reloaded, because Distinct may
                        // have folded several rows into one posted item. All of them get the same
                        // timestamp and the service's message.
                        recordsForReference = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();
                        var SentToVISOn = DateTime.Now;
                        foreach (var record in recordsForReference)
                        {
                            result.StatusId = (int)StatusType.OK;
                            result.StatusMessage = visResponse.message;
                            record.IsSentToVIS = true;
                            record.SentToVISOn = SentToVISOn;
                            record.VISResponseMsg = result.StatusMessage;
                            // Changes are saved once per row, so rows updated before an exception
                            // are already stored.
                            await _context.SaveChangeAsync();
                        }
                        Log.Information($"RequestBody {request}" + " | ResponseBody - " + result.StatusMessage);
                    }
                    else
                    {
                        // Rows are loaded before the reply is checked, but they are only changed
                        // in the "already posted" branch.
                        recordsForReference = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();
                        // Only this exact message from the service counts as delivered. Any other
                        // rejection leaves the rows unsent, so they are retried, and sets a Failed
                        // status with the service's message.
                        if (!visResponse.status && visResponse.message == "Transaction already Posted")
                        {
                            var SentToVISOn = DateTime.Now;
                            foreach (var record in recordsForReference)
                            {
                                result.StatusId = (int)StatusType.OK;
                                result.StatusMessage = visResponse.message;
                                record.IsSentToVIS = true;
                                record.SentToVISOn = SentToVISOn;
                                record.VISResponseMsg = result.StatusMessage;
                                await _context.SaveChangeAsync();
                            }
                            Log.Information($"RequestBody {request}" + " | ResponseBody - " + result.StatusMessage);
                        }
                        else
                        {
                            // The loop goes on after a rejection. A later successful record
                            // overwrites this Failed status, so the final result reflects only the
                            // last record.
                            result.StatusId = (int)StatusType.Failed;
                            result.StatusMessage = visResponse.message;
                        }
                    }
                }

                // Reached after every record in the batch has been posted.
                return result;
            }
            catch (Exception ex)
            {
                // The text built from the exception by Output becomes the Failed message and is
                // logged as fatal.
                var output = ex.Output();
                result.StatusId = (int)StatusType.Failed;
                result.StatusMessage = output;
                Log.Fatal($"Push AutoReg Records to VIS Service was not successful for this request {request} With this fault - {result.StatusMessage}");
                return result;
            }
        }

    }

}
