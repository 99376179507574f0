/*
 * Records a road-tax payment: takes an identifier that may be an assessment number or a payment
 * reference, and stops if a road-tax record already holds it. Otherwise it finds the matching
 * collection-report rows that carry a road-tax revenue code and verifies the first one with an
 * assessment number against AutoReg's invoice endpoint over HTTP GET. It then saves a
 * RoadTaxesRecord with one transaction-detail row per returned product and flags the collection
 * report as sent. Finally it posts a SHA-512-hashed payment notification to AutoReg and writes
 * AutoReg's reply onto the saved record. Two branches, a verified status and an unverified status
 * that still lists transaction details, run the same save-and-notify steps, and any exception
 * becomes a failed response.
 */
using System;
using Application.Interfaces;
using Application.Dtos;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Application;
using System.Threading.Tasks;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Infrastructure.Shared.Helpers;
using Application.Models.AutoRegPaymentNotification;
using Application.Models.RoadTaxesRequests;
using System.Net.Http;
using System.Globalization;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {


        /// <summary>
        /// Returns a Response&lt;string&gt; whose Succeeded and Message describe the outcome rather
        /// than throwing. Succeeded is false for duplicates, missing collection data, AutoReg
        /// rejections and validation failures. It is true once the record has been saved and the
        /// notification attempted, even when AutoReg did not accept the notification.
        /// </summary>
        public async Task<Response<string>> CustomerIdExistInRoadTaxesDatabase(string customerId)
        {
            // Filled in only by the save step and the notification branches; the other paths
            // return a fresh Response instead. When the save step is skipped, a later return of
            // this object carries whatever state it was created with.
            Response<string> response = new Response<string>();

            // Everything below, including database queries, both HTTP calls and JSON parsing, runs
            // inside this try, so a thrown exception reaches the catch and comes back as a failed
            // response.
            try
            {
                //VERIFY IF PAYMENT REF NUMBER ALREADY EXIST
                var existingRecords = await _context.RoadTaxesRecords
                      .Where(a => a.TransactionRefNo == customerId.Trim()
                      || a.PaymentRefNumber == customerId.Trim())
                      .Select(a => new
                      { a.PaymentRefNumber, a.TransactionRefNo, a.IssueDate, a.Amount })
                      .Distinct()
                      .OrderByDescending(x => x.IssueDate)
                      .ToListAsync();

                //IF RECORD EXIST RETURN (RECORD ALREADY EXIST)
                if (existingRecords.Any())
                {
                    // The rows are ordered by IssueDate descending, so this reads the most
                    // recently issued match, and the next line reads that same element again.
                    var paymentRefNumber = existingRecords.FirstOrDefault().PaymentRefNumber;
                    // Because the filter matched either column, the input may equal this value or
                    // the payment reference read above, so the message shows both.
                    var transactionRefNo = existingRecords.FirstOrDefault().TransactionRefNo;
                    // A duplicate stops the method before any collection-report lookup or AutoReg
                    // call.
                    return new Response<string>
                    {
                        Succeeded = false,
                        Message = $"Record Already Exist In Road Taxes Database Payment Ref. No. {paymentRefNumber} and  Customer Id - {transactionRefNo}",
                    };
                }
                //NO RECORD
                else
                {
                    // Matches the trimmed input against either AssessmentNo or PaymentRefNumber.
                    // The inner join on RevenueCode drops collection rows whose revenue code has
                    // no entry in RoadTaxesRevenues, so only road-tax payments survive. Distinct
                    // removes rows whose projected fields are all equal.
                    var collectionReportDetail = await _context.CollectionReports
                          .Where(a => a.AssessmentNo == customerId.Trim() 
                          || a.PaymentRefNumber == customerId.Trim()).Join(_context.RoadTaxesRevenues,
                             a => a.RevenueCode,
                             b => b.RevenueCode,
                             (a, b) => new CollectionRoadTaxesReportsDto
                             {
                                 PaymentRefNumber = a.PaymentRefNumber,
                                 AssessmentNo = a.AssessmentNo,
                                 Amount = (decimal)a.Amount,
                                 PayerName = a.PayerName,
                                 PayerAddress = a.PayerAddress,
                                 RevenueCode = a.RevenueCode,
                                 RevenueName = a.RevenueName,
                                 AgencyCode = a.AgencyCode,
                                 AgencyName = a.AgencyName,
                                 PaymentDate = a.PaymentDate,

                             }).Distinct().ToListAsync();
                    //COLLECTION REPORT DETAILS NOT AVAILABLE
                    if (collectionReportDetail.Count == 0)
                    {
                        // Reached when no collection row matches the input, or when none of the
                        // matching rows has a road-tax revenue code.
                        return new Response<string>
                        {
                            Succeeded = false,
                            Message = $"No Record Found For {customerId.Trim()}"
                        };
                    }
                    else
                    {
                        //Get Assessment Number From Details
                        var reportsWithAssessmentNo = collectionReportDetail.Where(x => !String.IsNullOrEmpty(x.AssessmentNo) && !String.IsNullOrWhiteSpace(x.AssessmentNo)).Select(x => new CollectionRoadTaxesReportsDto { PaymentRefNumber = x.PaymentRefNumber, AssessmentNo = x.AssessmentNo, Amount = x.Amount, PayerName = x.PayerName, PayerAddress = x.PayerAddress, RevenueCode = x.RevenueCode, RevenueName = x.RevenueName, AgencyCode = x.AgencyCode, AgencyName = x.AgencyName, PaymentDate = x.PaymentDate }).ToList();

                        // Only rows with a non-blank assessment number can be verified, because
                        // that number forms part of the AutoReg URL. If every row is blank,
                        // control skips to the final return below.
                        if (reportsWithAssessmentNo.Any())
                        {
                            //Get Assessment Details With Assessment No Default
                            var reportWithAssessmentNo = reportsWithAssessmentNo.FirstOrDefault();

                            // The query sets no order, so with several matching rows the one used
                            // is the first the database returns. Its assessment number, payment
                            // reference and payer fields drive every later step.
                            var assRefNo = reportWithAssessmentNo.AssessmentNo;

                            // The URL is the base URL, the invoice method, a slash, the trimmed
                            // assessment number, another slash and the state code. The base URL
                            // and the method constant must supply any separator between
                            // themselves.
                            string url = $"{_appSettings.AutoRegServiceBaseUrl}{AppConstants.AutoRegInvoiceMethod}/{assRefNo.Trim()}/{_appSettings.AutoRegStateCode}";

                            //GET REQUEST TO AUTOREG CUSTOMER VERIFICATION SERVICE
                            using HttpClient client = new HttpClient();
                            // A fresh HttpClient is created for this call and disposed when the
                            // method leaves this scope.
                            client.DefaultRequestHeaders.Accept.Clear();
                            // Asks AutoReg for a JSON body, which both deserialization paths below
                            // expect.
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // TryAddWithoutValidation returns a bool instead of throwing, and its
                            // result is not checked here.
                            client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
                            // The response is disposed at the end of scope. A network failure
                            // makes GetAsync throw, and the catch below then reports the exception
                            // text.
                            using var result = await client.GetAsync(url);

                            // Stays an empty DTO unless one of the two save branches replaces it.
                            RoadTaxesDto paymentDetailsFromAutoReg = new RoadTaxesDto();

                            //IF REQUEST IS NOT SUCCESSFUL RETURN MSG TO RESPONSE
                            if (!result.IsSuccessStatusCode)
                            {

                                // On a non-success status the body is still read, blocking on
                                // .Result, and parsed to get AutoReg's StatusMessage. An empty
                                // body yields null, which leads to the generic message below,
                                // while a non-JSON body throws into the catch.
                                var responseMsg = JsonConvert.DeserializeObject<CustomerVerification>(result.Content.ReadAsStringAsync().Result);

                                // A null here means AutoReg sent an error status with no parsable
                                // body.
                                if (responseMsg != null)
                                {
                                    // Uses customerId as passed in, not trimmed, next to the
                                    // payment reference of the chosen collection row.
                                    return new Response<string>()
                                    {
                                        Succeeded = false,
                                        Message = $"{responseMsg.StatusMessage} For Transaction Ref. No. : {customerId} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                    };

                                }
                                else
                                {
                                    // The wording differs from the branch above so that a caller
                                    // can tell an empty error body from an explicit AutoReg
                                    // message.
                                    return new Response<string>()
                                    {
                                        Succeeded = false,
                                        Message = $"No Message Returns From AutoReg Validation Service For Transaction Ref. No. : {customerId} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                    };
                                }




                            }

                            //IF SUCCESSFUL READ RESULT
                            var content = result.Content.ReadAsStringAsync().Result;
                            //DESERIALIZE RESULT TO OBJECT
                            var json = JsonConvert.DeserializeObject<ValidatedAutoRegServiceResponse>(content);
                            //IF NOTHING WAS RETURNED RETURN TO CLIENT
                            if (json is null)
                            {
                                // From here on, messages name the assessment number rather than
                                // the raw input.
                                return new Response<string>
                                {
                                    Succeeded = false,
                                    Message = $"AutoReg Validation Service Returns No Record For Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                };

                            }

                            // CHECK IF VALIDATION RAN SUCCESSFULLY
                            if (json?.customerVerification.Status == true)
                            {

                                //IF VALIDATION IS TRUE AND AMOUNT IS ZERO OR LESS
                                if (json.customerVerification.Amount <= 0)
                                {
                                    // Checks AutoReg's amount, not the collection-report amount.
                                    // For example, a verified invoice returning 0 is rejected
                                    // before anything is written.
                                    return new Response<string>()
                                    {
                                        Succeeded = false,
                                        Message = $"Amount must be greater than zero for Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                    };
                                }

                                //IF COUNTS OF TRANSACTION ASSESSMENT IS NOT EQUAL TO TRANSACTION ASSESSMENT COUNT
                                var totalTransAssessmentCount = json.customerVerification.TransactionDetailsCount;
                                // The declared count must equal the number of detail items
                                // actually returned. For example, TransactionDetailsCount 3 with
                                // only 2 items is rejected, so partial detail lists are never
                                // saved.
                                var totalTransAssessmentDetailsCount = json.customerVerification.TransactionDetails.Count;
                                // This check runs before the duplicate lookup and before any
                                // entity is added, so a rejected response leaves the database
                                // untouched.
                                if (totalTransAssessmentCount != totalTransAssessmentDetailsCount)
                                {
                                    // Returned as a failure, and no transaction-detail rows are
                                    // written for this payment.
                                    return new Response<string>()
                                    {
                                        Succeeded = false,
                                        Message = $"Inconsistence Transaction Details Count for Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}",
                                    };

                                }

                                //CURRENT CUSTOMER RECORD DETAILS
                                var currentrecord = new
                                {
                                    VedVehicleType = json.customerVerification.VehicleType,
                                    VedVehicleMake = json.customerVerification.VehicleMake,
                                    VedVehicleModel = json.customerVerification.VehicleModel,
                                    VedVehicleUse = json.customerVerification.VehicleUse,
                                    VedVehicleColor = json.customerVerification.VehicleColor,
                                    VedVehicleNo = json.customerVerification.VehicleNo,
                                    VedVehicleEngineNo = json.customerVerification.VehicleEngineNo,
                                    VedVehicleChasisNo = json.customerVerification.VehicleChasisNo,
                                    VedStateRegistered = json.customerVerification.StateRegistered,
                                    VedOwnersStateofResidence = json.customerVerification.OwnersStateofResidence,
                                    VedEngineCapacity = json.customerVerification.EngineCapacity,
                                    PayerAddress = json.customerVerification.PayerAddress,
                                    VedIssueDate = json.customerVerification.IssueDate,
                                    VedExpiryDate = json.customerVerification.ExpiryDate,
                                    VedTransDate = json.customerVerification.TransDate,
                                    ProcessingPoint = json.customerVerification.ProcessingPoint,
                                };


                                //MAP KEY CUSTOMERS DETAILS TO RECORD DTO
                                paymentDetailsFromAutoReg = new RoadTaxesDto
                                {
                                    Name = string.IsNullOrEmpty(json.customerVerification.PayerName) ? null : reportWithAssessmentNo.PayerName,
                                    Phone = json.customerVerification.PayerPhoneNo,
                                    PayerAddress = reportWithAssessmentNo.PayerAddress,
                                    PaymentRefNumber = reportWithAssessmentNo.PaymentRefNumber,
                                    TransactionRefNo = reportWithAssessmentNo.AssessmentNo,
                                    Amount = Convert.ToDecimal(json.customerVerification.Amount),
                                    RevenueCode = reportWithAssessmentNo.RevenueCode,
                                    RevenueName = reportWithAssessmentNo.RevenueName,
                                    AgencyCode = reportWithAssessmentNo.AgencyCode,
                                    AgencyName = reportWithAssessmentNo.AgencyName,
                                    DateCreated = DateTime.Now,
                                    TransactionTypeCode = null,
                                    TransactionTypeName = null,
                                    VehicleType = currentrecord.VedVehicleType,
                                    VehicleMake = currentrecord.VedVehicleMake,
                                    VehicleModel = currentrecord.VedVehicleModel,
                                    VehicleColor = currentrecord.VedVehicleColor,
                                    VehicleNo = currentrecord.VedVehicleNo,
                                    VehicleEngineNo = currentrecord.VedVehicleEngineNo,
                                    VehicleChasisNo = currentrecord.VedVehicleChasisNo,
                                    StateRegistered = currentrecord.VedStateRegistered,
                                    OwnersStateofResidence = currentrecord.VedOwnersStateofResidence,
                                    EngineCapacity = currentrecord.VedEngineCapacity,
                                    IssueDate = currentrecord.VedIssueDate,
                                    ExpiryDate = currentrecord.VedExpiryDate,
                                    TransDate = currentrecord.VedTransDate,
                                    ProcessingPoint = currentrecord.ProcessingPoint,
                                    UniqueReference = SessionNullChecker.ObjectToString(Guid.NewGuid()).Replace("-", "").ToLowerInvariant().Trim(),
                                };


                                //CHECK IF RECORD ALREADY EXIST
                                var storedRecords = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == assRefNo).Distinct().ToListAsync();

                                // Loads every stored record for this assessment number and
                                // compares payment references in memory. One assessment can
                                // therefore hold several records with different payments: with
                                // A1/P1 stored, a new payment P2 for A1 goes ahead, while a repeat
                                // of P1 is refused.
                                var recordAlreadyExists = storedRecords.Any(x => paymentDetailsFromAutoReg.PaymentRefNumber == x.PaymentRefNumber);


                                // The first check matched only the raw input. This one catches a
                                // record already saved under the assessment number plus payment
                                // reference when the caller passed some other identifier.
                                if (recordAlreadyExists)
                                {
                                    // The message reports the numbers of the first stored row for
                                    // this assessment number.
                                    var paymentRefNumber = storedRecords.FirstOrDefault().PaymentRefNumber;
                                    var transactionRefNo = storedRecords.FirstOrDefault().TransactionRefNo;
                                    // Returns before Add is called, so nothing is tracked or saved
                                    // for a duplicate.
                                    return new Response<string>
                                    {
                                        Succeeded = false,
                                        Message = $"Record Already Exist In Road Taxes Database Payment Ref. No. {paymentRefNumber} and  Customer Id - {transactionRefNo}",
                                    };
                                }

                                //IF CUSTOMER IS NOT IN ROADTAXESRECORD TABLE
                                if (!recordAlreadyExists)
                                {

                                    //MAPP ROADTAXES DTO DATA TO ROADTAXESRECORD
                                    var recordToSaveInRoadTaxesRecord = _mapper.Map<RoadTaxesRecord>(paymentDetailsFromAutoReg);
                                    // Add only tracks the entity. Nothing reaches the database
                                    // until SaveChangeAsync runs below, so the record, its detail
                                    // rows and the report flag are written together.
                                    _context.RoadTaxesRecords.Add(recordToSaveInRoadTaxesRecord);

                                    // Writes one detail row per product in AutoReg's response.
                                    // Each row takes the TransactionRefNo from AutoReg's response,
                                    // not the assessment number used to key the main record.
                                    foreach (var trans in json.customerVerification.TransactionDetails)
                                    {
                                        // CreationTime uses local time, while the sent and notify
                                        // timestamps further down use UTC.
                                        RoadTaxesTransactionDetailsDto insertTransDetail = new RoadTaxesTransactionDetailsDto
                                        {
                                            TransactionRefNo = json.customerVerification.TransactionRefNo,
                                            ProductCode = trans.ProductCode,
                                            ProductName = trans.ProductName,
                                            Amount = trans.ProductAmount,
                                            CreationTime = DateTime.Now,
                                        };

                                        // AutoMapper turns the DTO into the entity, so any field
                                        // this mapping leaves out is not stored.
                                        var recordToSaveInRoadTaxesTransactionTable = _mapper.Map<RoadTaxesTransactionDetails>(insertTransDetail);

                                        // A single-item list is passed on each pass through the
                                        // loop, so each product adds exactly one row.
                                        _context.RoadTaxesTransactionDetail.AddRange(new List<RoadTaxesTransactionDetails>
                                            {
                                                recordToSaveInRoadTaxesTransactionTable
                                            });
                                    }



                                    //UPDATE COLLECTION REPORT SANTO ROADTAXES TBL STATUS BY PAYMENT REF NUMBER
                                    var matchingReports = await _context.CollectionReports.Where(x => x.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).ToListAsync();

                                    // The chosen collection row came from this table with this
                                    // same payment reference, so this list normally holds at least
                                    // one row. Only its first element is flagged.
                                    if (matchingReports.Any())
                                    {

                                        // Both lines read the same in-memory element, because
                                        // FirstOrDefault on a materialised list always returns
                                        // index zero.
                                        matchingReports.FirstOrDefault().SentToRoadTaxesTbl = true;
                                        // Marks when the payment was moved into the road-tax
                                        // table. Together with the flag above, this lets other
                                        // code tell which collection rows have already been
                                        // processed.
                                        matchingReports.FirstOrDefault().SentToRoadTaxesTblOn = DateTime.UtcNow;

                                        //SAVE CHANGES
                                        await _context.SaveChangeAsync();

                                        //TRANSACTION WAS SUCCESSFUL
                                        response.Succeeded = true;
                                        // At this point the record, the detail rows and the flag
                                        // are stored. Any notification outcome below either
                                        // overwrites this message or returns this object as it is.
                                        response.Message = $"Transaction Successfully Save in Road Taxes Database for Transaction Id : {reportWithAssessmentNo.AssessmentNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}";

                                    }




                                }

                                //CALL AUTOREG PAYMENT NOTIFICATION ENDPOINT

                                //FORMAT AMOUNT WITHOUT GROUP SEPARATORS
                                var amount = reportWithAssessmentNo.Amount;
                                // Formats the collection report amount, not the AutoReg amount,
                                // with two decimals in invariant format, then drops the comma
                                // group separators, so 12345.6 becomes "12,345.60" and then
                                // "12345.60" whatever the server culture. The hash and the Total
                                // field must carry this same string.
                                var total = string.Concat(amount.ToString("N2", NumberFormatInfo.InvariantInfo).Split(new char[] { ',', ',' }));

                                //CREATE HASH
                                var hash = $"{reportWithAssessmentNo.AssessmentNo}{_appSettings.AutoRegPasskey.Trim()}{total}".CreateSHA512();


                                // The hash built above is CreateSHA512 applied to the assessment
                                // number, the trimmed passkey and the total, joined with no
                                // separators. The PassKey field itself is sent untrimmed. The
                                // payment date keeps only the year, month and day in invariant
                                // digits and drops the time of day.
                                var paymentDate = reportWithAssessmentNo.PaymentDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

                                //FORM REQUEST TO AUTOREG PAYMENT NOTIFICATION
                                RoadTaxesPaymentNotification roadTaxesPaymentNotification = new RoadTaxesPaymentNotification
                                {
                                    Total = total,
                                    Date = paymentDate,
                                    Source = _appSettings.AutoRegSourceName,
                                    Customer_id = reportWithAssessmentNo.AssessmentNo,
                                    PassKey = _appSettings.AutoRegPasskey,
                                    Hash = hash,
                                    ServicesDetails = null,

                                };

                                //CALL AUTOREG PAYMENT NOTIFICATION SERVICE
                                var notifyAutoReg = await this._genericHttpClientHandlerService.PostAsync<RoadTaxesPaymentNotification, RoadTaxesPaymentNotificationResponse>(_appSettings.AutoRegServiceBaseUrl + AppConstants.AutoRegPaymentNotificationMethod + _appSettings.AutoRegMerchantCode, roadTaxesPaymentNotification, "");

                                // A null from PostAsync still counts as success, because the
                                // payment is already stored. The notify fields on the record stay
                                // unset, so the record can be told apart from the notified ones.
                                if (notifyAutoReg is null)
                                {
                                    //NO RESPONSE FROM AUTOREG

                                    return new Response<string>
                                    {
                                        Succeeded = true,
                                        Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service is down.",
                                    };

                                }


                                //RESPONSE STATUS CODE IS 1
                                if (notifyAutoReg?.statusCode == "1")
                                {
                                    //RETURN RESPONSE
                                    response.Succeeded = true;
                                    // Status "1" means AutoReg answered without accepting the
                                    // notification, so the message says "But" and carries
                                    // AutoReg's text.
                                    response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                    //UPDATE DB WITH NOTIFICATION MESSAGE
                                    var record = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == roadTaxesPaymentNotification.Customer_id && r.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).Distinct().ToListAsync();


                                    // Customer_id holds the assessment number, which was saved as
                                    // the record's TransactionRefNo. With the payment reference,
                                    // this finds the row added above.
                                    var savedRecord = record.Distinct().ToList().FirstOrDefault();

                                    // NotifyAutoReg false, with a timestamp and AutoReg's message,
                                    // records that a reply came back but was not an acceptance.
                                    savedRecord.NotifyAutoReg = false;
                                    // UTC timestamp of when AutoReg's reply was recorded.
                                    savedRecord.NotifyAutoRegOn = DateTime.UtcNow;
                                    // Stores AutoReg's own text so the reason is kept with the
                                    // record.
                                    savedRecord.NotifyAutoRegMsg = notifyAutoReg.message;

                                    //SAVE CHANGES
                                    await _context.SaveChangeAsync();

                                    // The SaveChangeAsync result is not checked on this path.
                                    return response;



                                }
                                else if (notifyAutoReg?.statusCode == "0")
                                {

                                    // A status code of "0" is the accepted notification. The
                                    // record found by the assessment number and payment reference
                                    // gets NotifyAutoReg true and AutoReg's message.
                                    var record = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == roadTaxesPaymentNotification.Customer_id && r.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).Distinct().ToListAsync();


                                    // The record is queried from the database again by assessment
                                    // number and payment reference rather than reusing the entity
                                    // added earlier. Both lookups lead to the same row once it has
                                    // been saved.
                                    var savedRecord = record.Distinct().ToList().FirstOrDefault();
                                    // True marks the payment as accepted by AutoReg.
                                    savedRecord.NotifyAutoReg = true;
                                    // Time of acceptance in UTC.
                                    savedRecord.NotifyAutoRegOn = DateTime.UtcNow;
                                    // Keeps AutoReg's acceptance message on the record.
                                    savedRecord.NotifyAutoRegMsg = notifyAutoReg.message;

                                    //SAVE CHANGES
                                    if (await _context.SaveChangeAsync() > 0)
                                    {

                                        // A positive result from SaveChangeAsync is treated as the
                                        // notify fields having been stored, and the message then
                                        // says "And".
                                        response.Succeeded = true;
                                        // "And" here marks full success, against "But" wherever
                                        // AutoReg's reply was not fully recorded.
                                        response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} And AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                        // The payment is saved and the acceptance is recorded,
                                        // which ends the verified branch on full success.
                                        return response;
                                    }
                                    else
                                    {

                                        // If nothing was written, the payment is still reported as
                                        // successful, but the message uses the "But" wording.
                                        response.Succeeded = true;
                                        // Same text as the status "1" message, so callers cannot
                                        // tell the two apart by the message alone.
                                        response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                        // Returned with Succeeded true, because the payment row
                                        // itself was saved earlier.
                                        return response;

                                    }

                                }

                                // Any other status code leaves the notify fields unchanged, and the
                                // saved transaction is reported as it stands.
                                return response;


                            }

                            // An unverified status is still processed when AutoReg lists
                            // transaction details. Without any details it falls through to
                            // AutoReg's StatusMessage below.
                            if (json?.customerVerification.Status == false)
                            {

                                //Validation unsucessful but buy some miracle customer come up with balance
                                if (json?.customerVerification.TransactionDetails.Count > 0)
                                {

                                    //IF AMOUNT IS ZERO OR LESS
                                    if (json.customerVerification.Amount <= 0)
                                    {
                                        // The unverified branch applies the same amount rule as
                                        // the verified one.
                                        return new Response<string>()
                                        {
                                            Succeeded = false,
                                            Message = $"Amount must be greater than zero for Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                        };
                                    }

                                    //IF COUNTS OF TRANSACTION ASSESSMENT IS NOT EQUAL TO TRANSACTION ASSESSMENT COUNT
                                    var totalTransAssessmentCount = json.customerVerification.TransactionDetailsCount;
                                    // The same declared-against-actual count check, for example 2
                                    // declared with 2 items passes.
                                    var totalTransAssessmentDetailsCount = json.customerVerification.TransactionDetails.Count;
                                    // A failure here returns before anything is added to the
                                    // context.
                                    if (totalTransAssessmentCount != totalTransAssessmentDetailsCount)
                                    {
                                        // Same wording as the verified branch, so the message does
                                        // not show which status led here.
                                        return new Response<string>()
                                        {
                                            Succeeded = false,
                                            Message = $"Inconsistence Transaction Details Count for Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}",
                                        };

                                    }

                                    //CURRENT CUSTOMER RECORD DETAILS
                                    var currentrecord = new
                                    {
                                        VedVehicleType = json.customerVerification.VehicleType,
                                        VedVehicleMake = json.customerVerification.VehicleMake,
                                        VedVehicleModel = json.customerVerification.VehicleModel,
                                        VedVehicleUse = json.customerVerification.VehicleUse,
                                        VedVehicleColor = json.customerVerification.VehicleColor,
                                        VedVehicleNo = json.customerVerification.VehicleNo,
                                        VedVehicleEngineNo = json.customerVerification.VehicleEngineNo,
                                        VedVehicleChasisNo = json.customerVerification.VehicleChasisNo,
                                        VedStateRegistered = json.customerVerification.StateRegistered,
                                        VedOwnersStateofResidence = json.customerVerification.OwnersStateofResidence,
                                        VedEngineCapacity = json.customerVerification.EngineCapacity,
                                        PayerAddress = json.customerVerification.PayerAddress,
                                        VedIssueDate = json.customerVerification.IssueDate,
                                        VedExpiryDate = json.customerVerification.ExpiryDate,
                                        VedTransDate = json.customerVerification.TransDate,
                                        ProcessingPoint = json.customerVerification.ProcessingPoint,
                                    };


                                    //MAP KEY CUSTOMERS DETAILS TO RECORD DTO
                                    paymentDetailsFromAutoReg = new RoadTaxesDto
                                    {
                                        Name = string.IsNullOrEmpty(json.customerVerification.PayerName) ? null : reportWithAssessmentNo.PayerName,
                                        Phone = json.customerVerification.PayerPhoneNo,
                                        PayerAddress = reportWithAssessmentNo.PayerAddress,
                                        PaymentRefNumber = reportWithAssessmentNo.PaymentRefNumber,
                                        TransactionRefNo = reportWithAssessmentNo.AssessmentNo,
                                        Amount = Convert.ToDecimal(json.customerVerification.Amount),
                                        RevenueCode = reportWithAssessmentNo.RevenueCode,
                                        RevenueName = reportWithAssessmentNo.RevenueName,
                                        AgencyCode = reportWithAssessmentNo.AgencyCode,
                                        AgencyName = reportWithAssessmentNo.AgencyName,
                                        DateCreated = DateTime.Now,
                                        TransactionTypeCode = null,
                                        TransactionTypeName = null,
                                        VehicleType = currentrecord.VedVehicleType,
                                        VehicleMake = currentrecord.VedVehicleMake,
                                        VehicleModel = currentrecord.VedVehicleModel,
                                        VehicleColor = currentrecord.VedVehicleColor,
                                        VehicleNo = currentrecord.VedVehicleNo,
                                        VehicleEngineNo = currentrecord.VedVehicleEngineNo,
                                        VehicleChasisNo = currentrecord.VedVehicleChasisNo,
                                        StateRegistered = currentrecord.VedStateRegistered,
                                        OwnersStateofResidence = currentrecord.VedOwnersStateofResidence,
                                        EngineCapacity = currentrecord.VedEngineCapacity,
                                        IssueDate = currentrecord.VedIssueDate,
                                        ExpiryDate = currentrecord.VedExpiryDate,
                                        TransDate = currentrecord.VedTransDate,
                                        ProcessingPoint = currentrecord.ProcessingPoint,
                                        UniqueReference = SessionNullChecker.ObjectToString(Guid.NewGuid()).Replace("-", "").ToLowerInvariant().Trim(),
                                    };


                                    //CHECK IF RECORD ALREADY EXIST
                                    var storedRecords = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == assRefNo).Distinct().ToListAsync();

                                    // Same in-memory payment-reference match over all records
                                    // stored for this assessment number.
                                    var recordAlreadyExists = storedRecords.Any(x => paymentDetailsFromAutoReg.PaymentRefNumber == x.PaymentRefNumber);


                                    // Prevents a second save when the first check, by the raw
                                    // input, missed an existing row.
                                    if (recordAlreadyExists)
                                    {
                                        // Reports the numbers of the first stored row for this
                                        // assessment number.
                                        var paymentRefNumber = storedRecords.FirstOrDefault().PaymentRefNumber;
                                        // The stored TransactionRefNo is the assessment number
                                        // itself.
                                        var transactionRefNo = storedRecords.FirstOrDefault().TransactionRefNo;
                                        // No entity has been added yet, so nothing is written.
                                        return new Response<string>
                                        {
                                            Succeeded = false,
                                            Message = $"Record Already Exist In Road Taxes Database Payment Ref. No. {paymentRefNumber} and  Customer Id - {transactionRefNo}",
                                        };
                                    }

                                    //IF CUSTOMER IS NOT IN ROADTAXESRECORD TABLE
                                    if (!recordAlreadyExists)
                                    {

                                        //MAPP ROADTAXES DTO DATA TO ROADTAXESRECORD
                                        var recordToSaveInRoadTaxesRecord = _mapper.Map<RoadTaxesRecord>(paymentDetailsFromAutoReg);
                                        // Tracked only. It is written by the next SaveChangeAsync
                                        // in this branch.
                                        _context.RoadTaxesRecords.Add(recordToSaveInRoadTaxesRecord);

                                        // One detail row per listed product, as in the verified
                                        // branch.
                                        foreach (var trans in json.customerVerification.TransactionDetails)
                                        {
                                            // TransactionRefNo again comes from AutoReg's
                                            // response.
                                            RoadTaxesTransactionDetailsDto insertTransDetail = new RoadTaxesTransactionDetailsDto
                                            {
                                                TransactionRefNo = json.customerVerification.TransactionRefNo,
                                                ProductCode = trans.ProductCode,
                                                ProductName = trans.ProductName,
                                                Amount = trans.ProductAmount,
                                                CreationTime = DateTime.Now,
                                            };

                                            // The mapping turns the DTO into the stored detail
                                            // entity.
                                            var recordToSaveInRoadTaxesTransactionTable = _mapper.Map<RoadTaxesTransactionDetails>(insertTransDetail);

                                            // Each pass adds exactly one tracked detail row.
                                            _context.RoadTaxesTransactionDetail.AddRange(new List<RoadTaxesTransactionDetails>
                                            {
                                                recordToSaveInRoadTaxesTransactionTable
                                            });
                                        }



                                        //UPDATE COLLECTION REPORT SANTO ROADTAXES TBL STATUS BY PAYMENT REF NUMBER
                                        var matchingReports = await _context.CollectionReports.Where(x => x.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).ToListAsync();

                                        // Normally non-empty, because the chosen row came from
                                        // this table with this payment reference.
                                        if (matchingReports.Any())
                                        {

                                            // Only the first matching collection row is flagged as
                                            // sent.
                                            matchingReports.FirstOrDefault().SentToRoadTaxesTbl = true;
                                            // UTC timestamp of the move to the road-tax table.
                                            matchingReports.FirstOrDefault().SentToRoadTaxesTblOn = DateTime.UtcNow;

                                            //SAVE CHANGES
                                            await _context.SaveChangeAsync();

                                            //TRANSACTION WAS SUCCESSFUL
                                            response.Succeeded = true;
                                            // The record, the detail rows and the flag are
                                            // committed by the SaveChangeAsync just above.
                                            response.Message = $"Transaction Successfully Save in Road Taxes Database for Transaction Id : {reportWithAssessmentNo.AssessmentNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}";

                                        }




                                    }

                                    //CALL AUTOREG PAYMENT NOTIFICATION ENDPOINT

                                    //FORMAT AMOUNT WITHOUT GROUP SEPARATORS
                                    var amount = reportWithAssessmentNo.Amount;
                                    // Same formatting as the verified branch. For example, 12345.6
                                    // is sent as "12345.60" whatever the server culture.
                                    var total = string.Concat(amount.ToString("N2", NumberFormatInfo.InvariantInfo).Split(new char[] { ',', ',' }));

                                    //CREATE HASH
                                    var hash = $"{reportWithAssessmentNo.AssessmentNo}{_appSettings.AutoRegPasskey.Trim()}{total}".CreateSHA512();


                                    // The hash is built over the same fields as in the verified
                                    // branch. The date is sent as year-month-day with no time.
                                    var paymentDate = reportWithAssessmentNo.PaymentDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

                                    //FORM REQUEST TO AUTOREG PAYMENT NOTIFICATION
                                    RoadTaxesPaymentNotification roadTaxesPaymentNotification = new RoadTaxesPaymentNotification
                                    {
                                        Total = total,
                                        Date = paymentDate,
                                        Source = _appSettings.AutoRegSourceName,
                                        Customer_id = reportWithAssessmentNo.AssessmentNo,
                                        PassKey = _appSettings.AutoRegPasskey,
                                        Hash = hash,
                                        ServicesDetails = null,

                                    };

                                    //CALL AUTOREG PAYMENT NOTIFICATION SERVICE
                                    var notifyAutoReg = await this._genericHttpClientHandlerService.PostAsync<RoadTaxesPaymentNotification, RoadTaxesPaymentNotificationResponse>(_appSettings.AutoRegServiceBaseUrl + AppConstants.AutoRegPaymentNotificationMethod + _appSettings.AutoRegMerchantCode, roadTaxesPaymentNotification, "");

                                    // No reply from PostAsync still returns success, and the
                                    // notify fields stay unset.
                                    if (notifyAutoReg is null)
                                    {
                                        //NO RESPONSE FROM AUTOREG

                                        return new Response<string>
                                        {
                                            Succeeded = true,
                                            Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service is down.",
                                        };

                                    }


                                    //RESPONSE STATUS CODE IS 1
                                    if (notifyAutoReg?.statusCode == "1")
                                    {
                                        //RETURN RESPONSE
                                        response.Succeeded = true;
                                        // Status "1" is recorded as not accepted, with AutoReg's
                                        // text included.
                                        response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                        //UPDATE DB WITH NOTIFICATION MESSAGE
                                        var record = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == roadTaxesPaymentNotification.Customer_id && r.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).Distinct().ToListAsync();


                                        // The row is looked up by the assessment number, held in
                                        // Customer_id, and the payment reference.
                                        var savedRecord = record.Distinct().ToList().FirstOrDefault();

                                        // False records a reply that was not an acceptance.
                                        savedRecord.NotifyAutoReg = false;
                                        // UTC time at which the reply was stored.
                                        savedRecord.NotifyAutoRegOn = DateTime.UtcNow;
                                        // AutoReg's reply text is stored on the record.
                                        savedRecord.NotifyAutoRegMsg = notifyAutoReg.message;

                                        //SAVE CHANGES
                                        await _context.SaveChangeAsync();

                                        // Returned without checking the SaveChangeAsync result.
                                        return response;



                                    }
                                    else if (notifyAutoReg?.statusCode == "0")
                                    {

                                        // Status "0" marks the record as notified. The row is
                                        // found by the assessment number saved as
                                        // TransactionRefNo and by the payment reference.
                                        var record = await _context.RoadTaxesRecords.Where(r => r.TransactionRefNo == roadTaxesPaymentNotification.Customer_id && r.PaymentRefNumber == reportWithAssessmentNo.PaymentRefNumber).Distinct().ToListAsync();


                                        // Looks up the same row again for the acceptance update.
                                        var savedRecord = record.Distinct().ToList().FirstOrDefault();
                                        // True marks acceptance by AutoReg.
                                        savedRecord.NotifyAutoReg = true;
                                        // UTC acceptance time.
                                        savedRecord.NotifyAutoRegOn = DateTime.UtcNow;
                                        // AutoReg's acceptance message.
                                        savedRecord.NotifyAutoRegMsg = notifyAutoReg.message;

                                        //SAVE CHANGES
                                        if (await _context.SaveChangeAsync() > 0)
                                        {

                                            // A positive SaveChangeAsync result gives the "And"
                                            // wording.
                                            response.Succeeded = true;
                                            // Full success: the payment is saved and AutoReg's
                                            // acceptance is recorded.
                                            response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} And AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                            // Ends the unverified branch on full success.
                                            return response;
                                        }
                                        else
                                        {

                                            // Nothing written for the notify fields, but the
                                            // payment itself remains saved.
                                            response.Succeeded = true;
                                            // Same "But" wording as status "1".
                                            response.Message = $"Transaction Successful For Transaction Ref. No. {roadTaxesPaymentNotification.Customer_id} But AutoReg Payment Notification Service Message is :- {notifyAutoReg.message}";

                                            // Succeeded stays true because the record exists.
                                            return response;

                                        }

                                    }

                                    // Any other status code leaves the notify fields unchanged, and
                                    // the saved transaction is reported as it stands.
                                    return response;





                                }

                                // An unverified status with no transaction details is passed back
                                // to the caller with AutoReg's own StatusMessage.
                                return new Response<string>()
                                {
                                    Succeeded = false,
                                    Message = $"{json.customerVerification.StatusMessage} For Transaction Ref. No. : {assRefNo} and Payment Ref. No - {reportWithAssessmentNo.PaymentRefNumber}"
                                };




                            }


                        }

                        // Reached when no matching collection row has an assessment number, or
                        // when the status matches neither branch above. In the first case the
                        // filtered list is empty, so the ?? falls back to the first collection
                        // row, which exists because the empty-list case returned earlier.
                        return new Response<string>
                        {
                            Succeeded = false,
                            Message = $"Empty Transaction Ref. No. Found Against This Payment Ref. No {(reportsWithAssessmentNo.FirstOrDefault() ?? collectionReportDetail.FirstOrDefault()).PaymentRefNumber}"

                        };




                    }




                }

            }
            catch (Exception ex)
            {
                // Output is an extension whose text becomes the message. Anything already saved by
                // SaveChangeAsync stays saved, so an exception during the notification step can
                // report failure for a stored payment.
                var message = ex.Output();

                // Every caught exception returns a failure here instead of propagating to the
                // caller.
                return new Response<string>
                {
                    Succeeded = false,
                    Message = message,
                };


            }


        }


    }
}
