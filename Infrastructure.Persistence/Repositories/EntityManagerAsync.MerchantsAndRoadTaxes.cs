/*
 * Validates merchant codes and records validation failures, projects collection report rows into
 * search results, lists road tax payments and moves them into collection revenues, and looks up
 * agencies for a merchant. All methods share the EF context `_context`; the agency lookup also
 * uses `_dapper`, `_mapper` and `_appSettings`. `ValidateAndActivateMerchant` checks the code with
 * `IsMerchantValid`, logs failures through `InsertMerchantValidationErrors`, and otherwise loads
 * the merchant through `SwitchMerchant`, which checks the code again.
 * `MoveRecordToRoadTaxesTblByCustomerId` flags each moved road tax row as expired, so later
 * listing or moving calls for that customer no longer see it.
 */
using Application;
using Application.Dtos;
using Application.Enums;
using Application.Interfaces;
using Application.Models.AutoRegPaymentNotification;
using Application.Queries;
using AutoMapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        #region Merchant Validation
        /// <summary>
        /// Records a validation failure when merchantCode is null or whitespace or a failure message
        /// is given, and returns the failure fields. Otherwise nothing is saved and the response
        /// ends with Status true and the DBCommitSuccess code.
        /// </summary>
        public async Task<object> InsertMerchantValidationErrors(string merchantCode, string msg = null)
        {
            // The response is an ExpandoObject, so members exist only once assigned. The failure
            // path and the catch never add Status, so reading `response.Status` dynamically on
            // those responses fails with a binder error instead of returning false.
            dynamic response = new ExpandoObject();

            try
            {
                ErrorCode errorDetail;

                PostedTransactionError transactionError = new PostedTransactionError();

                //check for error
                if (string.IsNullOrWhiteSpace(merchantCode) || !string.IsNullOrEmpty(msg))
                {
                    // A null msg concatenates as empty. A blank merchant code with no msg gives "
                    // :: Merchant / Platform validation failed", and msg "X" gives "X :: Merchant
                    // / Platform validation failed".
                    transactionError.ExceptionMessage = msg + " :: Merchant / Platform validation failed";
                    transactionError.PostDetails = false;
                    transactionError.PostedDate = DateTime.Now;
                    transactionError.MerchantCode = merchantCode;

                    // Only StatusCode is taken from DBCommitFailed here.
                    errorDetail = CollectionErrorCodes.GetErrorCode(ErrorCodeEnum.DBCommitFailed);
                    response.ErrorCodeEnum = ErrorCodeEnum.InvalidPlatform;
                    response.StatusMessage = msg + " :: Merchant / Platform validation failed";
                    response.StatusCode = errorDetail.StatusCode;

                    // The error row is saved on its own call. If SaveChangesAsync throws, the
                    // catch overwrites ErrorCodeEnum, StatusMessage and StatusCode with the
                    // DBCommitFailed values, and the added entity stays tracked by the context.
                    _context.PostedTransactionError.Add(transactionError);

                    await _context.SaveChangesAsync();
                    return response;
                }

                // Reached only when merchantCode has non-whitespace text and msg is null or empty.
                errorDetail = CollectionErrorCodes.GetErrorCode(ErrorCodeEnum.DBCommitSuccess);
                response.Status = true;
                response.ErrorCodeEnum = ErrorCodeEnum.DBCommitSuccess;
                response.StatusMessage = errorDetail.StatusDescription;
                response.StatusCode = errorDetail.StatusCode;
            }
            catch (Exception)
            {
                // Catches any exception from the error-code lookup or the save, so callers always
                // get a response object and never an exception.
                var errorDetail = CollectionErrorCodes.GetErrorCode(ErrorCodeEnum.DBCommitFailed);
                response.ErrorCodeEnum = ErrorCodeEnum.DBCommitFailed;
                response.StatusMessage = errorDetail.StatusDescription;
                response.StatusCode = errorDetail.StatusCode;
            }
            return response;
        }


        /// <summary>
        /// An unknown or inactive code is passed to InsertMerchantValidationErrors with the
        /// InvalidMerchant message, which records it; its failure status code is copied into this
        /// response.
        /// </summary>
        private async Task<object> ValidateAndActivateMerchant(string merchantCode)
        {
            dynamic response = new ExpandoObject();

            //check IsValid
            if (!IsMerchantValid(merchantCode))
            {
                ErrorCode errorDetails = CollectionErrorCodes.GetErrorCode(ErrorCodeEnum.InvalidMerchant);

                // The status code and message are taken from the insert's response. When the save
                // throws, they carry the DBCommitFailed values rather than the InvalidMerchant
                // description.
                dynamic saveError = await InsertMerchantValidationErrors(merchantCode, errorDetails.StatusDescription);
                errorDetails.StatusCode = saveError.StatusCode;
                response.StatusCode = errorDetails.StatusCode;
                response.StatusMessage = saveError.StatusMessage;

                return response;
            }

            //switch merchant
            var merchant = await SwitchMerchant(merchantCode);
            // SwitchMerchant uses SingleAsync, which throws when no row or more than one row
            // matches. A found merchant makes Status true, and a missing one surfaces as an
            // exception rather than as Status false.
            response.Status = merchant != null;

            return response;
        }


        /// <summary>
        /// Throws ArgumentException for a code with no active merchant. SingleAsync throws
        /// InvalidOperationException if several active rows share the code.
        /// </summary>
        public async Task<Merchant> SwitchMerchant(string merchantCode)
        {
            //check IsValid
            if (!IsMerchantValid(merchantCode))
            {
                throw new ArgumentException($"Unknown merchant code {merchantCode}");
            }
            return await _context.Merchant.SingleAsync(x => (x.MerchantCode == merchantCode) && (x.IsActive));
        }

        /// <summary>
        /// Runs a synchronous EXISTS-style query against the database on every call. Inactive
        /// merchants count as invalid.
        /// </summary>
        public bool IsMerchantValid(string merchantCode) =>
            _context.Merchant.Any(x => (x.MerchantCode == merchantCode) && (x.IsActive));

        #endregion


        #region query methods
        /// <summary>
        /// The query is only built here and not run. `Contains` on the list becomes an SQL IN, so
        /// an empty list matches no rows.
        /// </summary>
        private async Task<List<CollectionSearchResponseDto>> GetCollectionNormSearch(List<string> paymentRefs)
        {
            
            //select all correspinding collection report normal final table
            var reports = _context.CollectionReportNormal
                                   .Where(x => paymentRefs.Contains(x.PaymentReferenceNo));

            return await ToCollectionReportDataOutputDto(reports);
        }

        /// <summary>
        /// Has no await and does its work synchronously. The first ToList runs the query once. The
        /// join then enumerates `reports` again, which runs the same query a second time.
        /// </summary>
        public static async Task<List<CollectionSearchResponseDto>> ToCollectionReportDataOutputDto(IQueryable<CollectionReportNormalInternalDto> reports)
        {
           
            var collectionReports = reports
                                         .Select(x => new CollectionReportOutputDto
                                         {
                                             ReceiptNo = x.ReceiptNo,
                                             PaymentReferenceNo = x.PaymentReferenceNo,
                                             MerchantCode = x.MerchantCode,
                                             TransacionAmount = x.TransacionAmount,
                                             PaymentMethod = x.PaymentMethod,
                                             PaymentChannel = x.PaymentChannel,
                                             TransactionDateTime = x.TransactionDateTime,
                                             RevenueCode = x.RevenueCode,
                                             DepositSlipNumber = x.DepositSlipNumber,
                                             ServiceCode = x.ServiceCode,
                                             BankBranch = x.BankBranch,
                                             ItemCode = x.ItemCode,
                                             CollectionReportNormalSplit = x.CollectionReportNormalSplit
                                         }).ToList();

            // Rows are joined on ReceiptNo alone, so repeated receipt numbers multiply results.
            // For example, two rows with receipt R give four outputs. Only the first projection's
            // fields are copied out.
            return collectionReports
                                    .Join(reports,
                                          outter => outter.ReceiptNo,
                                          inner => inner.ReceiptNo,
                                          (outter, inner) => new { outter = outter, inner = inner }
                                         )
                                   .Select(x => new CollectionSearchResponseDto
                                   {
                                       ReceiptNo = x.outter.ReceiptNo,
                                       PaymentReferenceNo = x.outter.PaymentReferenceNo,
                                       MerchantCode = x.outter.MerchantCode,
                                       TransacionAmount = x.outter.TransacionAmount,
                                       PaymentMethod = x.outter.PaymentMethod,
                                       PaymentChannel = x.outter.PaymentChannel,
                                       TransactionDateTime = x.outter.TransactionDateTime,
                                       RevenueCode = x.outter.RevenueCode,
                                       DepositSlipNumber = x.outter.DepositSlipNumber,
                                       ServiceCode = x.outter.ServiceCode,
                                       BankBranch = x.outter.BankBranch,
                                       ItemCode = x.outter.ItemCode,
                                       categories = ToCollectionReportCategoryDto(x.outter.CollectionReportNormalSplit)
                                   }).ToList();
        }

        /// <summary>
        /// The split lines as categories, member by member of the same names.
        /// </summary>
        private static List<CollectionSplittedReportDto> ToCollectionReportCategoryDto(List<CollectionSplittedReport> splits)
        {
            // The split lines are copied by a JSON round trip, so properties are matched by name.
            // A null list serializes to "null" and comes back as null.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<CollectionSplittedReportDto>>(Newtonsoft.Json.JsonConvert.SerializeObject(splits));
        }

        #endregion

        #region RoadTaxes
        /// <summary>
        /// Returns only rows whose payment window is not flagged expired, which are the rows
        /// MoveRecordToRoadTaxesTblByCustomerId has not yet moved. The query runs synchronously
        /// through ToList.
        /// </summary>
        public async Task<Response<RoadTaxesPaymentNotificationOnDemand>> GetRoadTaxesPaymentDetailsBycustomerId(string customerId, CancellationToken cancellationToken)
        {
            try
            {
                var roadtaxes = _context.AutoRegRoadTaxInfo.Where(p => p.CustomerId == customerId && p.isExpiredPaymentWindow == false)
                                                           .Select(p => p).ToList();


                List<RoadTaxesPaymentNotification> paymentCategories = new();

                foreach (var item in roadtaxes)
                {
                    // Numeric fields are turned into strings with ToString, which uses the current
                    // culture's number format.
                    paymentCategories.Add(new RoadTaxesPaymentNotification
                    {
                        Amount = item.EffectiveFee.ToString(),
                        ConvenienceFee = item.OtherPaymentChargies.ToString(),
                        Title_en = item.PaymentIdDescription,
                        Title_ar = item.PaymentIdDescriptionArabic,
                        CategoryPaymentCode = item.PaymentCode,
                        TotalAmountWithVat = item.TotalAmount.ToString(),
                        VatAmount = item.VatAmount.ToString(),
                        CriteriaId = item.CritiriaId.ToString(),
                        BankName = item.BankName,
                        categoryItem = item.ItemCode,
                        revenueCode = item.CollectionRevenueCode,

                    });
                }


                var paymentsNotification = new RoadTaxesPaymentNotificationOnDemand()
                {
                    PaymentCategories = paymentCategories
                };

                return new Response<RoadTaxesPaymentNotificationOnDemand>(paymentsNotification);
            }
            catch (Exception ex)
            {
                // Exceptions are returned as a Response whose message has the form "[method] -
                // message" instead of being thrown.
                return new Response<RoadTaxesPaymentNotificationOnDemand>(null, "[" + ex.TargetSite + "] - " + ex.Message);
            }

        }


        /// <summary>
        /// Copies each unexpired road tax row into a new CollectionRevenue and flags the source row
        /// expired. A single SaveChangesAsync commits the inserts and the flag updates together.
        /// </summary>
        public async Task<Response<string>> MoveRecordToRoadTaxesTblByCustomerId(string customerId, CancellationToken cancellationToken)
        {
            try
            {

                var response = new Response<string>();

                List<AutoRegRoadTaxInfo> roadtaxes = _context.AutoRegRoadTaxInfo
                                                             .Where(p => p.CustomerId == customerId && p.isExpiredPaymentWindow == false)
                                                             .Select(p => p).ToList();

                // With no matching rows, nothing is added, the save has no changes, and the
                // response still reports success. A second call for the same customer therefore
                // moves nothing.
                foreach (var item in roadtaxes)
                {
                    // CreatedBy, EnCommCode, AgencyId, CriteriaId and BillValidationRequired are
                    // the same fixed values for every row and are not taken from the road tax
                    // record.
                    var road = new CollectionRevenue
                    {
                        CollectionRevenueCode = item.CollectionRevenueCode,
                        BillValidationRequired = false,
                        CreatedBy = "1",
                        EnCommCode = 0,
                        AgencyCode = item.AgencyCode,
                        AgencyId = 81,
                        Amount = item.EffectiveFee,
                        BankName = item.BankName,
                        CollectionFeesCode = item.CollectionFeesCode,
                        RevenueDescription = item.RevenueDescription,
                        ConvenienceFees = item.OtherPaymentChargies,
                        CriteriaId = 1580,
                        MerchantCode = item.MerchantCode,
                        RevenueCategory = item.RevenueCategory,
                        PaymentIdDescriptionArabic = item.PaymentIdDescriptionArabic,
                        ItemCode = item.ItemCode,
                        RevenueNameArabic = item.RevenueNameArabic,
                        PaymentCode = item.PaymentCode,
                        PaymentIdDescription = item.PaymentIdDescription,
                        RevenueName = item.RevenueName,
                    };

                    _context.CollectionRevenues.Add(road);
                    // This tracked flag change is what removes the row from both road tax queries
                    // after the save.
                    item.isExpiredPaymentWindow = true;
                };
                await _context.SaveChangesAsync();

                response.Succeeded = true;

                return response;

            }
            catch (Exception ex)
            {
                return new Response<string>(null, "[" + ex.TargetSite + "] - " + ex.Message);
            }
        }
        #endregion

        #region GetAgencyByMerchantCode
        /// <summary>
        /// BillPurpose selects the source. Exactly "true" runs a raw SQL query over all agencies,
        /// and any other value filters agencies by merchant code through EF.
        /// </summary>
        public async Task<Response<List<CollectionAgencyDto>>> GetAllAgencyByMerchantCode(GetAllAgencyByMerchantCodeQuery request, CancellationToken cancellationToken)
        {

            List<CollectionAgencyDto> emptyData = new List<CollectionAgencyDto>();

            Response<List<CollectionAgencyDto>> response = new Response<List<CollectionAgencyDto>>();
            List<CollectionAgencyDto> data = new List<CollectionAgencyDto>();
            var isTrue = "true";


            // The right side is always "true", and the comparison is ordinal and case-sensitive.
            // For example, "true" takes the SQL path, while "True" or " true" fall through to the
            // EF path.
            if (!string.IsNullOrEmpty(request.BillPurpose) && request.BillPurpose == isTrue.ToLowerInvariant().Trim())
            {
                // This query does not filter by merchant code. It returns every agency linked to
                // an active, non-internal revenue that needs no bill validation, deduplicated by
                // SQL DISTINCT.
                string query1 = "SELECT DISTINCT b.AgencyId, b.AgencyCode, b.AgencyName " +
                                                 "FROM [Collection].[CollectionRevenue] a " +
                                                 "INNER JOIN [Collection].[CollectionAgency] b on a.AgencyId = b.AgencyId " +
                                                 "WHERE a.BillValidationRequired = '0' AND a.IsActive = '1' and a.isInternal = '0'";

                // Task.FromResult wraps a synchronous Dapper call, so the query runs on the
                // calling thread before the await. The cancellation token is not passed.
                data = await Task.FromResult(_dapper.GetAll<CollectionAgencyDto>(query1 ?? "", null, commandType: CommandType.Text, _appSettings.DefaultConnection))
                                       .ConfigureAwait(false);

                // An empty result reports failure, with an empty list as Data rather than null.
                // The message names the merchant code even though the SQL ignores it.
                if (!data.Any())
                {

                    response.Succeeded = false;
                    response.Message = "Record not found for Merchant Code : " + request.MerchantCode;
                    response.Data = emptyData;

                    return response;

                }

                response.Succeeded = true;
                response.Message = "Transaction Successful for Merchant Code : " + request.MerchantCode;
                // The results are sorted by AgencyName ascending before they are returned.
                response.Data = data.Distinct().OrderBy(x => x.AgencyName).ToList();

                return response;
            }


            // Only agencies registered under the request's merchant code and not marked internal
            // are loaded, and the cancellation token is honoured here.
            var agencies = await _context.CollectionAgencys
                                      .Where(x => x.MerchantCode == request.MerchantCode
                                                  && x.isInternal == false)
                                      .ToListAsync(cancellationToken)
                                      .ConfigureAwait(false);

            // As on the SQL path, no rows gives Succeeded false with an empty list.
            if (!agencies.Any())
            {

                response.Succeeded = false;
                response.Message = "Record not found for Merchant Code : " + request.MerchantCode;
                response.Data = emptyData;

                return response;

            }


            // The list is mapped with AutoMapper and kept in database order, without the sort
            // applied on the SQL path.
            data = _mapper.Map<List<CollectionAgencyDto>>(agencies);
            response.Succeeded = true;
            response.Message = "Transaction Successful for Merchant Code : " + request.MerchantCode;
            response.Data = data;

            return response;
        }


        #endregion

    }

}
