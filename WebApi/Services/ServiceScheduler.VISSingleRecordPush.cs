/*
 * Pushes one road-worthiness payment record, chosen by its transaction reference, to the VIS
 * service and records the outcome on every stored row carrying that reference. The method reads
 * through the shared _context and _appSettings fields of ServiceScheduler, builds an
 * AutoRegVehicleDetails payload from the newest unsent matching row, and posts it through
 * _genericHttpClientHandlerService. A successful reply, or a refusal saying the transaction is
 * already posted, sets IsSentToVIS, SentToVISOn and VISResponseMsg on those rows; other replies
 * only shape the returned MessageClass. Exceptions raised during the lookup, post or save are
 * caught and reported in that result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Serilog;
using Microsoft.Extensions.Options;
using Application.Enums;
using Infrastructure.Shared.Services;
using Application.Interfaces.Repositories;
using System.Security.Cryptography;
using Hangfire;
using Domain.Entities;
using Infrastructure.Persistence.Repositories;
using Microsoft.EntityFrameworkCore;
using Hangfire.SqlServer;
using Application.Filters;
using Application.Models.Paystack;
using Hangfire.Dashboard;
using Application.Interfaces.Services;
using System.Linq.Expressions;
using Application.Models.RoadTaxesRequests;

using Newtonsoft.Json;
using Infrastructure.Shared.Helpers;

namespace WebApi.Services
{
    public partial class ServiceScheduler
    {
        public async Task<Application.MessageClass> PushSingleAutoReg(string transactionRefNo)
        {

            Log.Information($"Push Single AutoReg RoadWorthiness record {transactionRefNo} To VIS started successfully. {DateTime.UtcNow}");

            var _returnResult = new Application.MessageClass();
            var recordsForReference = new List<RoadTaxesRecord>();
            // Declared outside the try so the catch block can log the payload; it stays empty if
            // the failure happens before serialization.
            string requestBody = string.Empty;
            try
            {
                // Only unsent rows with the configured road-worthiness revenue code qualify, and
                // the reference is trimmed first. Distinct over the projected fields collapses
                // rows with identical values, and ordering by IssueDate then Take(1) keeps at most
                // one, so the loop below runs zero or one time.
                var DataToBePosted = await _context.RoadTaxesRecords.Where(a => a.IsSentToVIS == false && a.RevenueCode == _appSettings.RoadWorthenessRevenueCode && a.TransactionRefNo == transactionRefNo.Trim()).Select(x => new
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
                    x.EngineCapacity
                }).Distinct().OrderByDescending(x => x.IssueDate).Take(1).ToListAsync().ConfigureAwait(false);

                // An empty match is reported as success, not failure, so a caller sees the same
                // status whether the record was pushed earlier or never existed and must read the
                // message to tell them apart.
                if (!DataToBePosted.Any())
                {
                    _returnResult.StatusId = Status.Success.ToInt();
                    _returnResult.StatusMessage = "No Record Details found for Transaction Ref. No - " + transactionRefNo + " to push as at - " + DateTime.Now;
                    Log.Information(_returnResult.StatusMessage);
                    return _returnResult;
                }

                // CreateSHA512 is applied to the trimmed VISBearer setting once, and that result,
                // not the raw setting, is what the post sends as its bearer value.
                var hashedSHA512Bearer = _appSettings.VISBearer.Trim().CreateSHA512();
                Log.Information("This is the BaseUrl - " + _appSettings.VISServiceUrl);

                foreach (var item in DataToBePosted)
                {
                    // StateOfRegistration comes from settings, while the registration centre and
                    // PaymentStatus "1" are fixed for every push; Amount is turned into text with
                    // Convert.ToString, which follows the current culture.
                    AutoRegVehicleDetails vehicleDetails = new AutoRegVehicleDetails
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
                        Registration_Center = "Oke-Mosan, Abeokuta.",
                        ServiceType = item.TransactionTypeName,
                        PaymentStatus = "1",
                        PaymentAmount = Convert.ToString(item.Amount),
                        EngineCapacity = item.EngineCapacity
                    };


                    // This JSON string is used only for logging; the post below is handed the
                    // object itself.
                    requestBody = JsonConvert.SerializeObject(vehicleDetails);
                    var visResponse = await _genericHttpClientHandlerService.PostAsync<AutoRegVehicleDetails, VISResponse>(_appSettings.VISServiceUrl + AppConstants.VISServiceMethod, vehicleDetails, hashedSHA512Bearer, null);
                    // A null reply is treated as the service being down: the method returns Failed
                    // at once and marks no rows.
                    if (visResponse == null)
                    {
                        _returnResult.StatusId = Status.Failed.ToInt();
                        _returnResult.StatusMessage = "Sorry, your request can not be process this time. Service is down. Kindly try later.";
                        _returnResult.StatusMessage = "Sorry, your request to push this " + vehicleDetails.Registration_Number + " record to VIS can not be process this time. VIS Service is down. Kindly try later.";
                        return _returnResult;
                    }

                    if (visResponse.status)
                    {
                        // Reloads by reference alone, without the IsSentToVIS or revenue-code
                        // filters, so every row sharing this TransactionRefNo is marked, including
                        // rows with other revenue codes.
                        recordsForReference = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();
                        // Taken once so all rows marked in this pass share the same SentToVISOn
                        // value.
                        var dateNow = DateTime.Now;

                        foreach (var record in recordsForReference)
                        {
                            _returnResult.StatusId = Status.Success.ToInt();
                            _returnResult.StatusMessage = visResponse.message;
                            record.IsSentToVIS = true;
                            record.SentToVISOn = dateNow;
                            record.VISResponseMsg = _returnResult.StatusMessage;
                            // A save is issued for each row in turn; if one throws, the catch
                            // block returns Failed for the whole call.
                            await _context.SaveChangeAsync();
                        }
                        Log.Information($"RequestBody {requestBody} | ResponseBody - {_returnResult.StatusMessage}");
                    }
                    else
                    {
                        recordsForReference = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == item.TransactionRefNo).ToListAsync();
                        // The exact, case-sensitive text "Transaction already Posted" is handled
                        // like success so those rows are marked and not pushed again; any other
                        // wording falls to the failure branch.
                        if (!visResponse.status && visResponse.message == "Transaction already Posted")
                        {
                            var dateNow = DateTime.Now;

                            foreach (var record in recordsForReference)
                            {
                                _returnResult.StatusId = Status.Success.ToInt();
                                _returnResult.StatusMessage = visResponse.message;
                                record.IsSentToVIS = true;
                                record.SentToVISOn = dateNow;
                                record.VISResponseMsg = _returnResult.StatusMessage;
                                await _context.SaveChangeAsync();
                            }
                            Log.Information($"RequestBody {requestBody} | ResponseBody - {_returnResult.StatusMessage}");

                        }
                        else
                        {
                            // The rows keep IsSentToVIS false, so a later call with the same
                            // reference selects them again.
                            _returnResult.StatusId = Status.Failed.ToInt();
                            _returnResult.StatusMessage = visResponse.message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The text produced by Output becomes the returned message, and the log line
                // includes requestBody, which is empty when the exception came before
                // serialization.
                var exceptionMessage = ex.Output();
                _returnResult.StatusId = Status.Failed.ToInt();
                _returnResult.StatusMessage = exceptionMessage;
                Log.Fatal($"Unable to push this Transaction Ref. No - {transactionRefNo} to VIS Service was not successful for this request {requestBody} With this fault - {_returnResult.StatusMessage}");
                return _returnResult;
            };

            // When the service replies with a failure other than a duplicate, no rows are marked,
            // and the result carries -1 with the service's message.
            return _returnResult;

        }
    }
}
