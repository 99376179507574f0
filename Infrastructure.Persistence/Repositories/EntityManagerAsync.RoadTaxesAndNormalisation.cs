/*
 * Records road-tax payment collections, normalises payments against collection reports, purges old
 * payment log rows, and asks a VIS job service to push one road-worthiness record. Both road-tax
 * methods reject a known transaction reference, build a RoadTaxesDto from the request and app
 * settings, map it and one detail entity per transaction detail onto the context, then save once.
 * The Before variant runs that save inside an execution strategy and an explicit transaction.
 * Normalisation validates the item count and merchant code, refuses references already normalised
 * in either table, then updates the matching CollectionReports and inserts normalisation rows in
 * one SaveChangesAsync call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Dtos.CollectionSearch;
using Application.Models;
using AutoMapper;
using Dapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Application.Interfaces;
using Application.Commands;
using Microsoft.EntityFrameworkCore;
using Infrastructure.Shared.Helpers;
using Microsoft.Extensions.Options;
using System.Data;
using Application.Queries;
using System.Net.Http;
using Application.ThirdParty.Response.Bank;
using Application.ThirdParty.Request.Bank;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Infrastructure.Shared.DapperHelper;
using Application;
using System.Globalization;
using Domain.Models;
using Application.Dtos.Requests;
using System.Security.Cryptography;
using Infrastructure.Persistence.Migrations;
using Application.Enums;
namespace Infrastructure.Persistence.Repositories
{
    /// <summary>
    /// CQRS Handler Implementation
    /// </summary>
    public partial class EntityManagerAsync : IEntityManager
    {

        /// <summary>
        /// Stores one road-tax collection with its product details inside an explicit database
        /// transaction. It returns Success when the save reports more than zero rows, and Failure
        /// for a duplicate reference, a zero count or any exception.
        /// </summary>
        public async Task<MessageClass> ProcessRoadTaxesRecordCollectionsBefore(RoadTaxesRecordCollectionsCommand request, CancellationToken cancellationToken)
        {
            var messageClass = new MessageClass();
            var roadTaxesDto = new RoadTaxesDto();
            var jsonentry = string.Empty;
            try
            {
                // The duplicate check runs before anything is added to the context, so a known
                // reference returns Failure and leaves no pending entities behind.
                if (_context.RoadTaxesRecords.Any(r => r.TransactionRefNo == request.TransactionRefNo))
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = "Transaction Reference Number previously exist with us for Transaction Ref. No. : " + request.TransactionRefNo;
                    jsonentry = JsonConvert.SerializeObject(request);
                    return messageClass;
                }
                var IsSentToVIS = false;
                var SentToVISOn = (DateTime?)null;
                var VISResponseMsg = string.Empty;
                var NotifyAutoReg = false;
                var NotifyAutoRegOn = (DateTime?)null;
                var NotifyAutoRegMsg = string.Empty;
                // Only the exact lowercase string "false" pre-marks the record as sent to VIS,
                // with the current UTC time and a fixed message. "False", "true" or a missing
                // setting leaves IsSentToVIS false, SentToVISOn null and the message empty.
                if (_appSettings.VISNotificationRequire == "false")
                {
                    IsSentToVIS = true;
                    SentToVISOn = DateTime.UtcNow;
                    VISResponseMsg = "Service not activated for this Merchant.";
                }
                // This follows the same rule as the VIS flag: only the exact string "false" fills
                // in the AutoReg notification fields up front.
                if (_appSettings.AutoRegPaymentNotificationRequire == "false")
                {
                    NotifyAutoReg = true;
                    NotifyAutoRegOn = DateTime.UtcNow;
                    NotifyAutoRegMsg = "Service not activated for this Merchant.";
                }
                // DateCreated uses local time, while the notification timestamps above use UTC.
                // UniqueReference removes hyphens from a new Guid's text and lowercases it, so the
                // standard 36-character form becomes 32 hex digits.
                roadTaxesDto = new RoadTaxesDto
                {
                    Name = request.PayerName ?? "",
                    Phone = request.PayerPhoneNo,
                    PayerAddress = request.PayerAddress,
                    PaymentRefNumber = request.PaymentRefNumber,
                    TransactionRefNo = request.TransactionRefNo,
                    Amount = request.Amount,
                    RevenueCode = null,
                    RevenueName = null,
                    AgencyCode = _appSettings.AutoRegAgencyCode,
                    AgencyName = _appSettings.AutoRegAgencyName,
                    DateCreated = DateTime.Now,
                    TransactionTypeCode = null,
                    TransactionTypeName = null,
                    VehicleType = request.VehicleType,
                    VehicleMake = request.VehicleMake,
                    VehicleModel = request.VehicleModel,
                    VehicleColor = request.VehicleColor,
                    VehicleNo = request.VehicleNo,
                    VehicleEngineNo = request.VehicleEngineNo,
                    VehicleChasisNo = request.VehicleChasisNo,
                    StateRegistered = request.StateRegistered,
                    OwnersStateofResidence = request.OwnersStateofResidence,
                    EngineCapacity = request.EngineCapacity,
                    IssueDate = request.IssueDate,
                    ExpiryDate = request.ExpiryDate,
                    TransDate = request.TransDate,
                    ProcessingPoint = request.ProcessingPoint,
                    UniqueReference = SessionNullChecker.ObjectToString(Guid.NewGuid()).Replace("-", "").ToLowerInvariant().Trim(),
                    IsSentToVIS = IsSentToVIS,
                    SentToVISOn = SentToVISOn,
                    VISResponseMsg = VISResponseMsg,
                    NotifyAutoReg = NotifyAutoReg,
                    NotifyAutoRegOn = NotifyAutoRegOn,
                    NotifyAutoRegMsg = NotifyAutoRegMsg
                };
                // The execution strategy wraps the transaction so the database provider may retry
                // the whole block. messageClass is reassigned inside it, so a retry overwrites the earlier
                // result.
                await _context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
                {
                    // If an exception leaves CommitAsync unreached, disposing the transaction
                    // through await using rolls it back. The exception then reaches the outer
                    // catch, which returns Failure.
                    await using var transaction = await _context.Database.BeginTransactionAsync();
                    {
                        var roadTaxesRecord = _mapper.Map<RoadTaxesRecord>(roadTaxesDto);
                        _context.RoadTaxesRecords.Add(roadTaxesRecord);
                        jsonentry = JsonConvert.SerializeObject(roadTaxesDto);
                        // A null TransactionDetail throws here and ends in the outer catch as
                        // Failure. An empty list saves only the header record.
                        foreach (var detail in request.TransactionDetail)
                        {
                            var dtoDetail = new RoadTaxesTransactionsDetailDto
                            {
                                TransactionRefNo = request.TransactionRefNo,
                                ProductCode = detail.ProductCode,
                                ProductName = detail.ProductName,
                                Amount = detail.ProductAmount,
                                ProductPaymentRefNumber = detail.ProductPaymentRefNumber
                            };
                            var mapDetail = _mapper.Map<RoadTaxesTransactionDetails>(dtoDetail);
                            // AddRange is given one mapped entity per iteration, so every detail
                            // is tracked and written by the single save below.
                            _context.RoadTaxesTransactionDetail.AddRange(mapDetail);
                        }
                        // The result is treated as a row count. Even when it is zero and Failure
                        // is set, the code still calls CommitAsync.
                        var result = (await _context.SaveChangeAsync());
                        if (result > 0)
                        {
                            messageClass.StatusId = ResponseMessage.Success;
                            messageClass.StatusMessage = "Transaction Successful.";
                        }
                        else
                        {
                            messageClass.StatusId = ResponseMessage.Failure;
                            messageClass.StatusMessage = "Transaction Unsuccessful";
                        }
                        await transaction.CommitAsync();
                    }
                });
            }
            catch (Exception e)
            {
                // The text from e.Output() becomes the StatusMessage. The caller sees Failure and
                // no exception.
                var msg = e.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = msg;
                return messageClass;
            }
            return messageClass;
        }
        /// <summary>
        /// Does the same work as ProcessRoadTaxesRecordCollectionsBefore but without an explicit
        /// transaction or execution strategy. It relies on the single SaveChangeAsync call to write
        /// the header and details together, and it also stamps each detail with CreationTime.
        /// </summary>
        public async Task<MessageClass> ProcessRoadTaxesRecordCollections(RoadTaxesRecordCollectionsCommand request, CancellationToken cancellationToken)
        {
            var messageClass = new MessageClass();
            RoadTaxesDto roadTaxesDto = new RoadTaxesDto();
            var jsonentry = string.Empty;

            try
            {
                // This is the same duplicate-reference guard as the transactional variant. It runs
                // before any entity is tracked.
                if (_context.RoadTaxesRecords.Any(r => r.TransactionRefNo == request.TransactionRefNo))
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = "Transaction Reference Number previously exist with us for Transaction Ref. No. : " + request.TransactionRefNo;
                    jsonentry = JsonConvert.SerializeObject(request);
                    return messageClass;
                }
                var IsSentToVIS = false;
                var SentToVISOn = (DateTime?)null;
                var VISResponseMsg = string.Empty;
                var NotifyAutoReg = false;
                var NotifyAutoRegOn = (DateTime?)null;
                var NotifyAutoRegMsg = string.Empty;
                if (_appSettings.VISNotificationRequire == "false")
                {
                    IsSentToVIS = true;
                    SentToVISOn = DateTime.UtcNow;
                    VISResponseMsg = "Service not activated for this Merchant.";
                }
                if (_appSettings.AutoRegPaymentNotificationRequire == "false")
                {
                    NotifyAutoReg = true;
                    NotifyAutoRegOn = DateTime.UtcNow;
                    NotifyAutoRegMsg = "Service not activated for this Merchant.";
                }

                roadTaxesDto = new RoadTaxesDto
                {
                    Name = request.PayerName ?? "",
                    Phone = request.PayerPhoneNo,
                    PayerAddress = request.PayerAddress,
                    PaymentRefNumber = request.PaymentRefNumber,
                    TransactionRefNo = request.TransactionRefNo,
                    Amount = request.Amount,
                    RevenueCode = null,
                    RevenueName = null,
                    AgencyCode = _appSettings.AutoRegAgencyCode,
                    AgencyName = _appSettings.AutoRegAgencyName,
                    DateCreated = DateTime.Now,
                    TransactionTypeCode = null,
                    TransactionTypeName = null,
                    VehicleType = request.VehicleType,
                    VehicleMake = request.VehicleMake,
                    VehicleModel = request.VehicleModel,
                    VehicleColor = request.VehicleColor,
                    VehicleNo = request.VehicleNo,
                    VehicleEngineNo = request.VehicleEngineNo,
                    VehicleChasisNo = request.VehicleChasisNo,
                    StateRegistered = request.StateRegistered,
                    OwnersStateofResidence = request.OwnersStateofResidence,
                    EngineCapacity = request.EngineCapacity,
                    IssueDate = request.IssueDate,
                    ExpiryDate = request.ExpiryDate,
                    TransDate = request.TransDate,
                    ProcessingPoint = request.ProcessingPoint,
                    UniqueReference = SessionNullChecker.ObjectToString(Guid.NewGuid()).Replace("-", "").ToLowerInvariant().Trim(),
                    IsSentToVIS = IsSentToVIS,
                    SentToVISOn = SentToVISOn,
                    VISResponseMsg = VISResponseMsg,
                    NotifyAutoReg = NotifyAutoReg,
                    NotifyAutoRegOn = NotifyAutoRegOn,
                    NotifyAutoRegMsg = NotifyAutoRegMsg
                };
                // The header entity is only tracked at this point. Nothing reaches the database
                // until the save after the detail loop.
                var roadTaxesRecord = _mapper.Map<RoadTaxesRecord>(roadTaxesDto);
                _context.RoadTaxesRecords.Add(roadTaxesRecord);
                jsonentry = JsonConvert.SerializeObject(roadTaxesDto);
                foreach (var detail in request.TransactionDetail)
                {
                    var dtoDetail = new RoadTaxesTransactionsDetailDto
                    {
                        TransactionRefNo = request.TransactionRefNo,
                        ProductCode = detail.ProductCode,
                        ProductName = detail.ProductName,
                        Amount = detail.ProductAmount,
                        ProductPaymentRefNumber = detail.ProductPaymentRefNumber,
                        CreationTime = DateTime.Now
                    };
                    var mapDetail = _mapper.Map<RoadTaxesTransactionDetails>(dtoDetail);
                    // Each detail carries the request's TransactionRefNo, which is the value that
                    // ties it to the header row.
                    _context.RoadTaxesTransactionDetail.AddRange(mapDetail);
                }

                // A positive count returns Success at once. Zero falls through to the Failure
                // status and the final return.
                var result = (await _context.SaveChangeAsync());
                if (result > 0)
                {
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = "Transaction Successful.";
                    return messageClass;
                }
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = "Transaction Unsuccessful";
            } 
            catch (Exception e)
            {
                // Exceptions thrown during mapping or saving end up here as a Failure with the
                // exception text.
                var msg = e.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = msg;
                return messageClass;
            }
            return messageClass;
        }

        /// <summary>
        /// Stateless helper built on a cryptographic random source.
        /// </summary>
        public static string GetDigitRandomNumbers()
        {
            // The upper bound is exclusive, so num ranges from 1 to 899,999,999.
            int num = RandomNumberGenerator.GetInt32(1, 900000000);
            // "D5" pads to at least five digits without truncating. For example, 42 becomes
            // "00042" and 123456789 stays nine digits, so the result has between five and nine
            // characters.
            return num.ToString("D5");
        }

        /// <summary>
        /// Deletes payment-collection log rows older than 25 days using the log connection string.
        /// On an exception it returns a MessageClass whose status fields were never set.
        /// </summary>
        public async Task<MessageClass> DeletePreviousLogsAsync()
        {
            var messageClass = new MessageClass();
            try
            {
                DateTime sourcedate = DateTime.Now;
                // The cutoff is 25 days before local now, not UTC.
                DateTime destinationDate = sourcedate.AddDays(-25);
                string dateFormat1 = "yyyy MMM dd hh:mm:ss tt";
                // The cutoff is sent as invariant-culture text in 12-hour form with an AM/PM
                // marker, so the database must convert the string back when it compares it with
                // TimeStamp.
                var destinationDatestring = destinationDate.ToString(dateFormat1, CultureInfo.InvariantCulture);

                string deleteQuery = @"DELETE FROM Logs.PaymentCollectionsService WHERE TimeStamp <= @TimeStamp";
                var parameters = new DynamicParameters();
                parameters.Add("TimeStamp", destinationDatestring);
                // Task.FromResult wraps a synchronous Execute call. The delete runs to completion
                // on the calling thread before the await resumes.
                var res = await Task.FromResult(_dapper.Execute<int>(deleteQuery ?? "", parameters, commandType: CommandType.Text, _appSettings.DMPSLOGEVENTSConnection));
                messageClass.StatusMessage = "Record deleted successfully";
                messageClass.StatusId = ResponseMessage.Success;
                var json = JsonConvert.SerializeObject(messageClass);

            }
            catch (Exception e)
            {
                // The exception is swallowed. The caller gets the MessageClass without a success
                // status or message.
                var msg = e.Output();
            }
            return messageClass;
        }

        /// <summary>
        /// Validates a normalisation batch, refuses it if any reference was already normalised, and
        /// otherwise applies it through the private list overload. Its Response&lt;string&gt;
        /// reports the outcome.
        /// </summary>
        public async Task<Response<string>> ProcessPaymentNormalisation(ProcessPaymentNormalisationCommand input)
        {
            var response = new Response<string>();

            // The declared PaymentItemCount must equal the number of items sent. For example, a
            // count of 3 with two items fails here before any query runs.
            if (input.PaymentItemCount != input.CollectionNormaliseItems.Count)
            {
                CollectionErrorCodes.GetErrorCode(ErrorCodeEnum.Norm01);
                response.Succeeded = false;
                response.Message = "Inconsistent normalisation record(s) count";
                return response;
            }

            // Only the merchant code configured in app settings is accepted.
            if (input.MerchantCode != _appSettings.MerchantCode)
            {
                response.Succeeded = false;
                response.Message = "Invalid agent";
                return response;
            }

            // Duplicate references within one request are not rejected here. Each duplicate still
            // passes through the update loop and is inserted as its own normalisation row.
            var paymentRefNumbers = input.CollectionNormaliseItems.Select(x => x.PaymentRefNumber).ToList();

            // Both lookups run synchronously against the context before anything is changed.
            var normalisedPayments = CheckPaymentNormalisationStatus(paymentRefNumbers);

            var normalisedReports = CheckCollectionReportStatus(paymentRefNumbers);

            if (normalisedPayments.Any() || normalisedReports.Any())
            {
                response.Succeeded = false;
                // The message lists only the normalisation-table hits whenever there are any, and
                // lists report hits only when that table has none. Entries are joined with " And
                // ", so hits on A1 and B2 read "A1 already normalised … And B2 already normalised
                // …". The "t" format gives a single A or P.
                response.Message = string.Join(" And ", normalisedPayments.Any()
                    ? normalisedPayments.Select(x => $"{x.PaymentRefNumber} already normalised to {x.PayerUtin} by {x.NormalisedBy} on {x.NormalisedDate:dd/MM/yyyy hh:mm t}")
                     : normalisedReports.Select(x => $"{x.PaymentRefNumber} already normalised to {x.PayerUtin} by {x.NormalisedBy} on {x.NormalisedDate:dd/MM/yyyy hh:mm t}"));

                return response;
            }

            // NormalisedDate is set to local now. PlatformCode and UserId stay unset on this path.
            var payload = input.CollectionNormaliseItems.Select(x => new CollectionReportNormalisation
            {
                PaymentRefNumber = x.PaymentRefNumber,
                PayerUtin = x.PayerUtin,
                PayerName = x.PayerName,
                NormalisedBy = x.NormalisedBy,
                NormalisedDate = DateTime.Now,
            }).ToList();

            // Overload resolution picks the private List<CollectionReportNormalisation> version,
            // which returns a row count, 0 or -1.
            var normalisePaymentResult = await ProcessPaymentNormalisation(payload);

            // Only a positive count counts as success. Both 0 (a reference with no collection
            // report) and -1 (an empty list) produce the generic failure message.
            if (normalisePaymentResult > 0)
            {
                response.Succeeded = true;
                response.Message = "Successful";
                return response;
            }

            response.Succeeded = false;
            response.Message = "Failed to complete, kindly check pass parameter";
            return response;
        }

        /// <summary>
        /// A normalisation row counts as done only when NormalisedBy, PayerUtin and NormalisedDate
        /// are all non-null. A row missing any of them does not block a new attempt.
        /// </summary>
        private List<CollectionReportNormalisation> CheckPaymentNormalisationStatus(List<string> paymentRefNumbers)
        {
            return _context.CollectionReportNormalisations
                .Where(x => paymentRefNumbers.Contains(x.PaymentRefNumber)
                            &&
                            x.NormalisedBy != null
                            &&
                            x.PayerUtin != null
                            &&
                            x.NormalisedDate != null
                ).ToList();
        }

        /// <summary>
        /// On collection reports, either PayerUtin or PayerID satisfies the payer condition,
        /// together with NormalisedBy and NormalisedDate being non-null.
        /// </summary>
        private List<CollectionReport> CheckCollectionReportStatus(List<string> paymentRefNumbers)
        {
            return _context.CollectionReports
                .Where(x => paymentRefNumbers.Contains(x.PaymentRefNumber)
                            &&
                            x.NormalisedBy != null
                            &&
                            (x.PayerUtin != null || x.PayerID != null)
                            &&
                            x.NormalisedDate != null
                ).ToList();
        }

        /// <summary>
        /// Maps incoming normalisation DTOs to entities stamped with local now. The platform code
        /// and user id are optional and default to null.
        /// </summary>
        private List<CollectionReportNormalisation> ToCollectionReportNormalisations(List<CollectionNormaliseDto> payments, string platformCode = null, int? userId = null)
        {
            return payments.Select(x => new CollectionReportNormalisation
            {
                PaymentRefNumber = x.PaymentRefNumber,
                PayerUtin = x.PayerUtin,
                PayerName = x.PayerName,
                NormalisedBy = x.NormalisedBy,
                NormalisedDate = DateTime.Now,
                PlatformCode = platformCode,
                UserId = userId
            }).ToList();
        }

        /// <summary>
        /// Updates each matching collection report and inserts the normalisation rows in one save.
        /// It returns -1 for a null or empty list, 0 as soon as a reference has no report, and
        /// otherwise the number of rows EF Core wrote.
        /// </summary>
        private async Task<int> ProcessPaymentNormalisation(List<CollectionReportNormalisation> colPayments)
        {
            if (colPayments == null || !colPayments.Any())
            {
                return -1;
            }

            foreach (var colPayment in colPayments)
            {
                var payRef = colPayment.PaymentRefNumber;
                // SingleOrDefault throws when two reports share the reference, and returns null
                // when none matches, which gives 0. The whole batch fails either way, because
                // SaveChangesAsync has not run yet.
                var colReport = _context.CollectionReports
                    .Where(a => a.PaymentRefNumber == payRef)
                    .SingleOrDefault();
                if (colReport == null)
                {
                    // Returning here leaves the reports modified so far as tracked changes that
                    // are not saved. They stay pending on the context.
                    return 0;
                }
                colReport.NormalisedBy = colPayment.NormalisedBy;
                colReport.NormalisedDate = DateTime.Now;
                // PayerID and PayerUtin both receive the UTIN. That satisfies the payer condition
                // in CheckCollectionReportStatus, so a later request for the same reference is
                // refused.
                colReport.PayerID = colPayment.PayerUtin;
                colReport.PayerUtin = colPayment.PayerUtin;
            }

            await _context.CollectionReportNormalisations.AddRangeAsync(colPayments);
            // The count includes both the updated reports and the inserted rows. For two items it
            // is typically 4: two updates and two inserts.
            return await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Asks the VIS job service to push one road-worthiness record, as the scheduler's job of
        /// the same name does.
        /// </summary>
        public async Task<MessageClass> PushSingleAutoRegRoadWorthinessToVIS(string transactionRefNo, CancellationToken cancellationToken)
        {
            MessageClass messageClass = new MessageClass();
            try
            {
                // Sends a GET to the VIS base URL joined with the push-method constant, passing
                // the transaction reference as its single parameter.
                var apiResponse = await _genericHttpClientHandlerService.GetSingleParameterAsync<Response<string>>(
                    _appSettings.VisServiceBaseUrl + AppConstants.VisPushAutoRegSingleRoadWorthinessMethod,
                    transactionRefNo
                    );
                // Success requires a non-null response whose Succeeded flag is true. Anything else
                // is Failure.
                messageClass.StatusId = apiResponse != null && apiResponse.Succeeded ? ResponseMessage.Success : ResponseMessage.Failure;
                // A null response yields only the fixed prefix text. A successful response passes
                // its Message through unchanged, and an unsuccessful one is prefixed with "Service
                // Return this message - ".
                messageClass.StatusMessage = apiResponse == null ? "Service Return this error - " : apiResponse.Succeeded ? apiResponse.Message : $"Service Return this message - {apiResponse.Message}";
            }
            catch (Exception err)
            {
                messageClass.StatusId = ResponseMessage.Failure;
                // Exceptions, including HTTP failures raised by the handler, become Failure with
                // the exception text followed by the UTC time.
                messageClass.StatusMessage = $"{err.Output()} as at {DateTime.UtcNow}";
            }
            return messageClass;
        }
    }
}
