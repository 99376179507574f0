/*
 * Looks up collection banks, collection records and payment details, and records online payments
 * fetched from the Remita gateway. Bank and per-reference lookups use LINQ over the class's
 * _context, while the filtered search and the finance report call stored procedures through Dapper
 * on a connection from OpenConnection. For online receipts, GenerateOnlineReceiptAsync calls
 * AddRemitaCollection, which gets the gateway reply from HttpWebRequest, maps it to an
 * OnlinePaymentDetails and only adds that row to _context. GenerateOnlineReceiptAsync then saves
 * it. Most methods rethrow exceptions, but GetPaymentDetailsFromFinance and HttpWebRequest turn
 * them into a failed Response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Dtos;
using Application.Interfaces;
using Application.Interfaces.Repositories;
using Application.Queries;
using Application.Queries.Collection;
using Application.Responses.CollectionBank;
using Application.Responses.Identity;
using AutoMapper;
using Dapper;
using Domain.Entities;
using Domain.Enums;
using Infrastructure.Persistence.Contexts;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Application.Queries.CollectionBank;
using Domain.Constants;
using System.Data.SqlClient;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Returns every branch of each active, non-internal collection bank, one row per bank and
        /// branch pair, sorted by branch name. An empty result is a failure with an empty list, not
        /// null.
        /// </summary>
        public async Task<Response<List<CollectionBankAndBranchDto>>> GetAllCollectionBankAndBranch()
        {
            var data = new List<CollectionBankAndBranchDto>();
            var response = new Response<List<CollectionBankAndBranchDto>>();
            try
            {
                // The inner join on BankCode drops banks that have no branch and branches whose
                // bank is missing or filtered out. CbnBankCode is taken from the bank, so every
                // branch of one bank carries the same value.
                var query = (from bank in _context.CollectionBanks
                             join branch in _context.CollectionBankBranchs on bank.BankCode equals branch.BankCode
                             where bank.IsActive == true && bank.isInternal == false
                             select new CollectionBankAndBranchDto
                             {
                                 BankCode = bank.BankCode,
                                 BankName = bank.BankName,
                                 BranchCode = branch.BranchCode,
                                 BranchName = branch.BranchName,
                                 CbnBankCode = bank.CbnCode
                             }).OrderBy(x => x.BranchName);
                var collection = await query.ToListAsync().ConfigureAwait(false);
                // No rows gives Succeeded false and "Record not found." with the empty list from
                // above, so callers can read Data without a null check.
                if (!collection.Any())
                {
                    response.Succeeded = false;
                    response.Message = "Record not found.";
                    response.Data = data;
                    return response;
                }

                response.Succeeded = true;
                response.Message = "Transaction Successful.";
                response.Data = collection;
                return response;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack trace, so callers
                // see database errors unchanged.
                throw;
            }
        }

        /// <summary>
        /// Maps the gateway's reply for refNo onto a new OnlinePaymentDetails and adds it to
        /// _context without saving, so the caller must save changes. Only CreatedOn, OrderId,
        /// CollectionsInterface and PipelineName are read from model. Every other field comes from
        /// the reply.
        /// </summary>
        public async Task<Response<OnlinePaymentDetails>> AddRemitaCollection(string refNo, OnlinePaymentDetails model)
        {
            try
            {
                // This is a blocking call. HttpWebRequest waits on the HTTP request synchronously,
                // and the method has no await of its own.
                var response = HttpWebRequest(refNo);
                var returnedOnlinePaymentDetails = new OnlinePaymentDetails();
                var _response = new Response<OnlinePaymentDetails>();
                if (response.Succeeded)
                {
                    // Newtonsoft turns the reply into JToken objects when the target is object.
                    // Serializing it back to JSON and deserializing it as RemitaApiResponse gives
                    // typed fields.
                    var result = JsonConvert.DeserializeObject<RemitaApiResponse>(JsonConvert.SerializeObject(response.Data));
                    // A null result happens when the reply body was the JSON literal null. It
                    // falls through to the failure at the end of this block and adds no row.
                    if (result != null)
                    {

                        returnedOnlinePaymentDetails.CreatedOn = model.CreatedOn;
                        returnedOnlinePaymentDetails.OrderId = model.OrderId;
                        returnedOnlinePaymentDetails.CollectionsInterface = model.CollectionsInterface;
                        returnedOnlinePaymentDetails.PipelineName = model.PipelineName;
                        // A missing amount is stored as 0 rather than failing.
                        returnedOnlinePaymentDetails.Amount = result.amount ?? 0;
                        returnedOnlinePaymentDetails.MerchantCode = result.merchantId;
                        returnedOnlinePaymentDetails.PaymentMethod = result.paymentMethod;
                        returnedOnlinePaymentDetails.RetrievalReference = result.retrievalReferenceNumber;
                        // A missing settlementDate, as on a pending result, leaves the default date.
                        returnedOnlinePaymentDetails.SettlementDate = string.IsNullOrEmpty(result.settlementDate) ? default : DateTime.Parse(result.settlementDate);
                        // A missing merchant reference is stored as an empty string, so
                        // PaymentReference is never null on this row.
                        returnedOnlinePaymentDetails.PaymentReference = result.merchantPaymentReference ?? "";
                        returnedOnlinePaymentDetails.RRR = result.rrr;
                        // CreatedOn is assigned a second time here, so the value copied from model
                        // is replaced by the current local time.
                        returnedOnlinePaymentDetails.CreatedOn = DateTime.Now;
                        returnedOnlinePaymentDetails.CreatedBy = "System";

                        // The comparison is exact and case-sensitive. Only the status "Approved"
                        // takes this branch, and any other status, including a different casing,
                        // is recorded as pending.
                        if (result.status.Equals("Approved"))
                        {
                            returnedOnlinePaymentDetails.IsProcessed = false;
                            returnedOnlinePaymentDetails.PaymentStatus = PaymentConstants.Completed;
                            returnedOnlinePaymentDetails.AuthorizationCode = result.authorization_code;
                            returnedOnlinePaymentDetails.Description = result.responseDescription;
                            // PaymentDate is parsed from settlementDate. An empty settlementDate
                            // is handled for SettlementDate above, but not here.
                            returnedOnlinePaymentDetails.PaymentDate = DateTime.Parse(result.settlementDate ?? "");
                            returnedOnlinePaymentDetails.TransactionRef = result.TransactionId;
                            // The approved row is only tracked by the context. It reaches the
                            // database only when the caller saves changes.
                            _context.OnlinePayments.Add(returnedOnlinePaymentDetails);
                            _response.Succeeded = true;
                            _response.Message = "Transaction Successful.";
                            _response.Data = returnedOnlinePaymentDetails;
                            return _response;
                        }
                        else
                        {
                            // Pending rows are stored with IsProcessed true, which is the opposite
                            // of approved rows. PaymentDate is left at its default here.
                            returnedOnlinePaymentDetails.IsProcessed = true;
                            returnedOnlinePaymentDetails.PaymentStatus = PaymentConstants.Pending;
                            returnedOnlinePaymentDetails.AuthorizationCode = result.authorization_code;
                            returnedOnlinePaymentDetails.Description = result.responseDescription;
                            returnedOnlinePaymentDetails.TransactionRef = result.TransactionId;
                            // A pending row is still added to the context. Once saved, it is
                            // stored although the response reports failure.
                            _context.OnlinePayments.Add(returnedOnlinePaymentDetails);
                            _response.Succeeded = false;
                            // Concatenating response.Data puts the gateway's JSON reply, as text,
                            // into the message.
                            _response.Message = "Transaction return status code - " + response.Data;
                            _response.Data = returnedOnlinePaymentDetails;
                            return _response;
                        }
                    }

                    // Reached only when the reply deserialized to null. The returned Data is an
                    // empty OnlinePaymentDetails that was never added to the context.
                    _response.Succeeded = false;
                    _response.Message = "Transaction return status code - " + response.Data;
                    _response.Data = returnedOnlinePaymentDetails;
                    return _response;
                }

                // Reached when the gateway call failed. If HttpWebRequest caught an exception,
                // Data is null and the message ends after the dash. On an error status, the
                // message carries the reply body.
                _response.Succeeded = false;
                _response.Message = "Transaction return status code - " + response.Data;
                _response.Data = returnedOnlinePaymentDetails;
                return _response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the gateway for the reference's payment and saves it as an online payment, approved
        /// or pending.
        /// </summary>
        public async Task<Response<OnlinePaymentDetails>> GenerateOnlineReceiptAsync(GenerateOnlineReceiptQuery request, CancellationToken cancellationToken)
        {
            var response = await AddRemitaCollection(request.RefNo, new OnlinePaymentDetails { CreatedOn = DateTime.Now });
            // This save writes whatever AddRemitaCollection added, approved or pending, and runs
            // even when the response reports failure. If AddRemitaCollection throws, nothing is
            // saved.
            await _context.SaveChangeAsync(cancellationToken);
            return response;
        }

        public async Task<Response<List<CollectionSearchResponseDto>>> GetCollectionSearch(GetCollectionSearchQuery input)
        {
            var response = new Response<List<CollectionSearchResponseDto>>();
            try
            {
                var sql = "";
                var collection = new List<CollectionSearchResponseDto>();
                // The range is widened to whole days. Any time on the start day becomes 00:00:00,
                // and any time on the end day becomes 23:59:59.997, the end of that day.
                string startDatestring = input.StartDate.ToString("yyyy-MM-dd") + " 00:00:00";
                string endDatestring = input.EndDate.ToString("yyyy-MM-dd") + " 23:59:59.997";
                // Parsing the built strings back gives DateTime bounds that cover whole days. For
                // example, a start of 14:30 and an end of 09:15 widen to 00:00:00 on the start day
                // and 23:59:59.997 on the end day.
                DateTime startdate = DateTime.Parse(startDatestring);
                DateTime enddate = DateTime.Parse(endDatestring);
                // The stored procedure takes five positional parameters. Dapper fills each @name
                // from the property of the same name on the anonymous object below.
                sql = "EXEC [dbo].[GetCollectionsByFilter] @CollectionTypeRevenueCode, @RevenueHeadCode, @RevenueSubHeadCode, @StartDate, @EndDate";

                // OpenConnection returns an already opened connection. The using block closes and
                // disposes it on every return path and on exceptions.
                using (IDbConnection conn = OpenConnection())
                {
                    // The filter codes are passed to the procedure as given, so how empty or null
                    // codes act is decided in the database.
                    var rslt = await conn.QueryMultipleAsync(sql, new
                    {
                        CollectionTypeRevenueCode = input.CollectionTypeRevenueCode,
                        RevenueHeadCode = input.RevenueHeadCode,
                        RevenueSubHeadCode = input.RevenueSubHeadCode,
                        StartDate = startdate,
                        EndDate = enddate
                    });

                    // Only the first result set is read. Any further sets the procedure returns
                    // are ignored.
                    collection = rslt.Read<CollectionSearchResponseDto>().ToList();
                    if (!collection.Any())
                    {
                        // As in the bank lookup, no rows means Succeeded false with an empty list
                        // in Data.
                        response.Succeeded = false;
                        response.Message = "Record not found.";
                        response.Data = collection;
                        return response;
                    }

                    response.Succeeded = true;
                    response.Message = "Transaction Successful.";
                    response.Data = collection;
                    return response;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs one query per payment reference and concatenates the results in the order of
        /// paymentRefs. A duplicate reference gives its rows twice, an empty list gives an empty
        /// result, and a null list throws on the foreach.
        /// </summary>
        public async Task<List<CollectionSearchResponseDto>> GetCollectionsByPaymentReferences(List<string> paymentRefs)
        {
            var data = new List<CollectionSearchResponseDto>();
            try
            {
                foreach (var item in paymentRefs)
                {
                    // Only completed payments match, compared case-insensitively through ToLower.
                    // The inner joins drop any collection without a matching revenue head, revenue
                    // subhead or collection type row, and more than one match in a joined table
                    // multiplies the row.
                    var query = (from coll in _context.Collections
                                 join renc in _context.RevenueHeads on coll.RevenueHeadCode equals renc.RevenueHeadCode
                                 join rsub in _context.RevenueSubHeads on coll.RevenueSubHeadCode equals rsub.RevenueSubHeadCodeCode
                                 join ctype in _context.VWCollectionTypesWithRevenues on coll.CollectionTypeCode equals ctype.CollectionTypeCode
                                 where coll.PaymentReference == item && coll.PaymentStatus.ToLower() == PaymentConstants.Completed.ToLower()
                                 select new CollectionSearchResponseDto
                                 {
                                     Id = coll.Id,
                                     Amount = coll.Amount,
                                     PaymentReference = coll.PaymentReference,
                                     TaxPayerId = coll.TaxPayerId,
                                     TaxPayerName = coll.TaxPayerName,
                                     TaxPayerTIN = coll.TaxPayerTIN,
                                     TaxPayerAddress = coll.TaxPayerAddress,
                                     TaxPayerEmailAddress = coll.TaxPayerEmailAddress,
                                     TaxPayerPhoneNo = coll.TaxPayerPhoneNo,
                                     RevenueHeadCode = coll.RevenueHeadCode,
                                     RevenueHeadName = renc.RevenueHeadName,
                                     RevenueSubHeadCode = coll.RevenueSubHeadCode,
                                     RevenueSubHeadName = rsub.RevenueSubHeadName,
                                     CollectionReference = coll.CollectionReference,
                                     CollectionDate = coll.CollectionDate,
                                     PaymentDate = coll.PaymentDate,
                                     CollectionStatus = coll.CollectionStatus,
                                     Description = coll.Description,
                                     LoadById = coll.LoadById,
                                     CollectionModeCode = coll.CollectionModeCode,
                                     CollectionTypeCode = coll.CollectionTypeCode,
                                     CollectionTypeName = ctype.CollectionTypeName,
                                     Quantity = coll.Quantity,
                                     CollectionChannelId = coll.CollectionChannelId,
                                     PaymentStatus = coll.PaymentStatus,
                                     ReceiptNumber = coll.ReceiptNumber,
                                 }).OrderBy(x => x.CollectionDate);
                    // Each reference is a separate round trip to the database. Sorting by
                    // CollectionDate applies only within one reference's rows, not across the
                    // whole list.
                    var collection = await query.ToListAsync().ConfigureAwait(false);
                    data.AddRange(collection);
                }

                if (!data.Any())
                {
                    return data;
                }

                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds a SqlConnection from the "DefaultConnection" connection string and opens it
        /// before returning. The caller owns the connection and must dispose it, as the using
        /// blocks in this class do.
        /// </summary>
        private IDbConnection OpenConnection()
        {
            var connectionString = _configuration.GetConnectionString("DefaultConnection");
            IDbConnection conn = new SqlConnection(connectionString);
            // If the connection string is missing or the server cannot be reached, Open throws, so
            // the caller gets the exception before any query runs.
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Filters completed collections with nested checks on the three codes. Each code is
        /// treated as absent only when it equals "", and a null code counts as given. A set revenue
        /// head also filters by subhead and type, and a set subhead also filters by type. The date
        /// bounds are used as passed, with both ends inclusive and no widening to whole days.
        /// </summary>
        private async Task<List<CollectionSearchResponseDto>> SearchCollection(GetCollectionSearchQuery input)
        {
            if (input.RevenueHeadCode == "")
            {
                if (input.RevenueSubHeadCode == "")
                {
                    if (input.CollectionTypeRevenueCode == "")
                    {
                        // No code filter applies in this branch, so only the payment-date range
                        // and the completed status limit the rows.
                        var query = (from coll in _context.Collections
                                     join renc in _context.RevenueHeads on coll.RevenueHeadCode equals renc.RevenueHeadCode
                                     join rsub in _context.RevenueSubHeads on coll.RevenueSubHeadCode equals rsub.RevenueSubHeadCodeCode
                                     join ctype in _context.VWCollectionTypesWithRevenues on coll.CollectionTypeCode equals ctype.CollectionTypeCode
                                     where coll.PaymentDate >= input.StartDate && coll.PaymentDate <= input.EndDate && coll.PaymentStatus.ToLower() == PaymentConstants.Completed.ToLower()
                                     select new CollectionSearchResponseDto
                                     {
                                         Id = coll.Id,
                                         Amount = coll.Amount,
                                         PaymentReference = coll.PaymentReference,
                                         TaxPayerId = coll.TaxPayerId,
                                         TaxPayerName = coll.TaxPayerName,
                                         TaxPayerTIN = coll.TaxPayerTIN,
                                         TaxPayerAddress = coll.TaxPayerAddress,
                                         TaxPayerEmailAddress = coll.TaxPayerEmailAddress,
                                         TaxPayerPhoneNo = coll.TaxPayerPhoneNo,
                                         RevenueHeadCode = coll.RevenueHeadCode,
                                         RevenueHeadName = renc.RevenueHeadName,
                                         RevenueSubHeadCode = coll.RevenueSubHeadCode,
                                         RevenueSubHeadName = rsub.RevenueSubHeadName,
                                         CollectionReference = coll.CollectionReference,
                                         PaymentOrderReference = coll.PaymentOrderReference,
                                         CollectionDate = coll.CollectionDate,
                                         PaymentDate = coll.PaymentDate,
                                         CollectionStatus = coll.CollectionStatus,
                                         Description = coll.Description,
                                         LoadById = coll.LoadById,
                                         CollectionModeCode = coll.CollectionModeCode,
                                         CollectionTypeCode = coll.CollectionTypeCode,
                                         CollectionTypeName = ctype.CollectionTypeName,
                                         Quantity = coll.Quantity,
                                         CollectionChannelId = coll.CollectionChannelId,
                                         PaymentStatus = coll.PaymentStatus,
                                         ReceiptNumber = coll.ReceiptNumber,
                                     }).OrderBy(x => x.CollectionDate);
                        // Unlike GetCollectionsByPaymentReferences, every branch of this search
                        // also fills PaymentOrderReference.
                        return await query.ToListAsync().ConfigureAwait(false);
                    }

                    else
                    {
                        // Only the collection type code is compared here, against
                        // CollectionTypeCode on the collection row.
                        var query = (from coll in _context.Collections
                                     join renc in _context.RevenueHeads on coll.RevenueHeadCode equals renc.RevenueHeadCode
                                     join rsub in _context.RevenueSubHeads on coll.RevenueSubHeadCode equals rsub.RevenueSubHeadCodeCode
                                     join ctype in _context.VWCollectionTypesWithRevenues on coll.CollectionTypeCode equals ctype.CollectionTypeCode
                                     where coll.CollectionTypeCode == input.CollectionTypeRevenueCode && coll.PaymentDate >= input.StartDate && coll.PaymentDate <= input.EndDate && coll.PaymentStatus.ToLower() == PaymentConstants.Completed.ToLower()
                                     select new CollectionSearchResponseDto
                                     {
                                         Id = coll.Id,
                                         Amount = coll.Amount,
                                         PaymentReference = coll.PaymentReference,
                                         TaxPayerId = coll.TaxPayerId,
                                         TaxPayerName = coll.TaxPayerName,
                                         TaxPayerTIN = coll.TaxPayerTIN,
                                         TaxPayerAddress = coll.TaxPayerAddress,
                                         TaxPayerEmailAddress = coll.TaxPayerEmailAddress,
                                         TaxPayerPhoneNo = coll.TaxPayerPhoneNo,
                                         RevenueHeadCode = coll.RevenueHeadCode,
                                         RevenueHeadName = renc.RevenueHeadName,
                                         RevenueSubHeadCode = coll.RevenueSubHeadCode,
                                         RevenueSubHeadName = rsub.RevenueSubHeadName,
                                         CollectionReference = coll.CollectionReference,
                                         PaymentOrderReference = coll.PaymentOrderReference,
                                         CollectionDate = coll.CollectionDate,
                                         PaymentDate = coll.PaymentDate,
                                         CollectionStatus = coll.CollectionStatus,
                                         Description = coll.Description,
                                         LoadById = coll.LoadById,
                                         CollectionModeCode = coll.CollectionModeCode,
                                         CollectionTypeCode = coll.CollectionTypeCode,
                                         CollectionTypeName = ctype.CollectionTypeName,
                                         Quantity = coll.Quantity,
                                         CollectionChannelId = coll.CollectionChannelId,
                                         PaymentStatus = coll.PaymentStatus,
                                         ReceiptNumber = coll.ReceiptNumber
                                     }).OrderBy(x => x.CollectionDate);
                        return await query.ToListAsync().ConfigureAwait(false);
                    }
                }

                else
                {
                    // With a subhead code given, the collection type code is compared as well,
                    // whatever its value.
                    var query = (from coll in _context.Collections
                                 join renc in _context.RevenueHeads on coll.RevenueHeadCode equals renc.RevenueHeadCode
                                 join rsub in _context.RevenueSubHeads on coll.RevenueSubHeadCode equals rsub.RevenueSubHeadCodeCode
                                 join ctype in _context.VWCollectionTypesWithRevenues on coll.CollectionTypeCode equals ctype.CollectionTypeCode
                                 where coll.CollectionTypeCode == input.CollectionTypeRevenueCode && coll.RevenueSubHeadCode == input.RevenueSubHeadCode && coll.PaymentDate >= input.StartDate && coll.PaymentDate <= input.EndDate && coll.PaymentStatus.ToLower() == PaymentConstants.Completed.ToLower()
                                 select new CollectionSearchResponseDto
                                 {
                                     Id = coll.Id,
                                     Amount = coll.Amount,
                                     PaymentReference = coll.PaymentReference,
                                     TaxPayerId = coll.TaxPayerId,
                                     TaxPayerName = coll.TaxPayerName,
                                     TaxPayerTIN = coll.TaxPayerTIN,
                                     TaxPayerAddress = coll.TaxPayerAddress,
                                     TaxPayerEmailAddress = coll.TaxPayerEmailAddress,
                                     TaxPayerPhoneNo = coll.TaxPayerPhoneNo,
                                     RevenueHeadCode = coll.RevenueHeadCode,
                                     RevenueHeadName = renc.RevenueHeadName,
                                     RevenueSubHeadCode = coll.RevenueSubHeadCode,
                                     RevenueSubHeadName = rsub.RevenueSubHeadName,
                                     CollectionReference = coll.CollectionReference,
                                     PaymentOrderReference = coll.PaymentOrderReference,
                                     CollectionDate = coll.CollectionDate,
                                     PaymentDate = coll.PaymentDate,
                                     CollectionStatus = coll.CollectionStatus,
                                     Description = coll.Description,
                                     LoadById = coll.LoadById,
                                     CollectionModeCode = coll.CollectionModeCode,
                                     CollectionTypeCode = coll.CollectionTypeCode,
                                     CollectionTypeName = ctype.CollectionTypeName,
                                     Quantity = coll.Quantity,
                                     CollectionChannelId = coll.CollectionChannelId,
                                     PaymentStatus = coll.PaymentStatus,
                                     ReceiptNumber = coll.ReceiptNumber,
                                 }).OrderBy(x => x.CollectionDate);
                    return await query.ToListAsync().ConfigureAwait(false);
                }
            }

            else
            {
                // With a revenue head code given, the head, subhead and collection type codes must
                // all match.
                var query = (from coll in _context.Collections
                             join renc in _context.RevenueHeads on coll.RevenueHeadCode equals renc.RevenueHeadCode
                             join rsub in _context.RevenueSubHeads on coll.RevenueSubHeadCode equals rsub.RevenueSubHeadCodeCode
                             join ctype in _context.VWCollectionTypesWithRevenues on coll.CollectionTypeCode equals ctype.CollectionTypeCode
                             where coll.CollectionTypeCode == input.CollectionTypeRevenueCode && coll.RevenueSubHeadCode == input.RevenueSubHeadCode && coll.RevenueHeadCode == input.RevenueHeadCode && coll.PaymentDate >= input.StartDate && coll.PaymentDate <= input.EndDate && coll.PaymentStatus.ToLower() == PaymentConstants.Completed.ToLower()
                             select new CollectionSearchResponseDto
                             {
                                 Id = coll.Id,
                                 Amount = coll.Amount,
                                 PaymentReference = coll.PaymentReference,
                                 TaxPayerId = coll.TaxPayerId,
                                 TaxPayerName = coll.TaxPayerName,
                                 TaxPayerTIN = coll.TaxPayerTIN,
                                 TaxPayerAddress = coll.TaxPayerAddress,
                                 TaxPayerEmailAddress = coll.TaxPayerEmailAddress,
                                 TaxPayerPhoneNo = coll.TaxPayerPhoneNo,
                                 RevenueHeadCode = coll.RevenueHeadCode,
                                 RevenueHeadName = renc.RevenueHeadName,
                                 RevenueSubHeadCode = coll.RevenueSubHeadCode,
                                 RevenueSubHeadName = rsub.RevenueSubHeadName,
                                 CollectionReference = coll.CollectionReference,
                                 PaymentOrderReference = coll.PaymentOrderReference,
                                 CollectionDate = coll.CollectionDate,
                                 PaymentDate = coll.PaymentDate,
                                 CollectionStatus = coll.CollectionStatus,
                                 Description = coll.Description,
                                 LoadById = coll.LoadById,
                                 CollectionModeCode = coll.CollectionModeCode,
                                 CollectionTypeCode = coll.CollectionTypeCode,
                                 CollectionTypeName = ctype.CollectionTypeName,
                                 Quantity = coll.Quantity,
                                 CollectionChannelId = coll.CollectionChannelId,
                                 PaymentStatus = coll.PaymentStatus,
                                 ReceiptNumber = coll.ReceiptNumber,
                             }).OrderBy(x => x.CollectionDate);
                return await query.ToListAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the finance procedure's rows for a whole-day range built from optional date
        /// strings. A null bound means today, so with neither date given the range is all of the
        /// current day.
        /// </summary>
        public async Task<Response<List<CollectionReportDto>>> GetPaymentDetailsFromFinance(GetPaymentDetailsQuery request, CancellationToken cancellationToken)
        {
            var response = new Response<List<CollectionReportDto>>();
            try
            {
                var startDate = DateTime.Now;
                if (request.StartDate != null)
                {
                    // DateTime.Parse throws FormatException on text it cannot read. The catch
                    // below turns that into a failed response instead of rethrowing.
                    startDate = DateTime.Parse(request.StartDate);
                }

                var endDate = DateTime.Now;
                if (request.EndDate != null)
                {
                    endDate = DateTime.Parse(request.EndDate);
                }

                // Both bounds are widened to whole days, from 00:00:00 on the start day to
                // 23:59:59.997 on the end day. They are passed as strings, so the database converts
                // them.
                var startDateString = startDate.ToString("yyyy-MM-dd") + " 00:00:00";
                var endDateString = endDate.ToString("yyyy-MM-dd") + " 23:59:59.997";

                var sql = "EXEC [dbo].[GetPaymentDetailsFromFinance] @StartDate, @EndDate";

                using (IDbConnection conn = OpenConnection())
                {
                    // Dapper sends the two bound strings as string parameters to the procedure.
                    var rslt = await conn.QueryMultipleAsync(sql, new { StartDate = startDateString, EndDate = endDateString });

                    var collection = rslt.Read<CollectionReportDto>().ToList();
                    // An empty result still comes back as a success with the "Record(s) found"
                    // message.
                    return new Response<List<CollectionReportDto>>(collection, true, "Record(s) found");
                }

            }
            catch (Exception ex)
            {
                // Every exception, from parsing or from the database, becomes Succeeded false with
                // a generic message. Data is left at its default and the exception detail is
                // dropped.
                response.Succeeded = false;
                response.Message = "An error occurred while fetching the payment details";
                return response;
            }
        }

        /// <summary>
        /// Asks the Remita gateway (RemitaServiceUrl + "/" + reference) for a payment's status. Data
        /// is the parsed reply; Succeeded is false when the call fails or the gateway answers an error.
        /// </summary>
        public Response<object> HttpWebRequest(string refNo)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // The reference is trimmed and escaped so it forms one path segment. For
                    // example, " ab/c " becomes "ab%2Fc". A null refNo throws on Trim and ends in
                    // the catch below.
                    var result = client.GetAsync(_appSettings.RemitaServiceUrl + "/" + Uri.EscapeDataString(refNo.Trim())).GetAwaiter().GetResult();
                    // Both waits block the calling thread until the reply arrives. A new
                    // HttpClient is created and disposed on each call.
                    var content = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is read whatever the status, so error replies also reach Data. A
                    // body that is not valid JSON throws here and is caught below.
                    var data = JsonConvert.DeserializeObject<object>(content);
                    // Succeeded follows the HTTP status code, and the message gives its number and
                    // reason phrase, such as "Remita service returned 404 Not Found".
                    return new Response<object>(data, result.IsSuccessStatusCode, $"Remita service returned {(int)result.StatusCode} {result.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                // Network, parsing and null-reference errors all return Succeeded false with null
                // Data and the exception's message, so callers never see an exception from this
                // method.
                return new Response<object>(null, false, ex.Message);
            }
        }
    }
}
