/*
 * Looks up payment collection data in two ways. ICMACollectionSearch runs a named procedure over
 * its own SQL connection through Dapper and maps each row to a DTO. VerifyReceiptsDetails checks
 * each requested payment reference and amount against collection reports joined to payment methods
 * through the EF context. It builds one result entry per request item, then totals the list into a
 * response marked succeeded.
 */
using Application;
using Application.Dtos;
using Application.Enums;
using Application.Exceptions;
using Application.Interfaces;
using Application.Models;
using Application.Queries;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Only the agency branch and the date range come from the caller. Every other filter is an
        /// empty string except the revenue bank account code, which is fixed. Dapper maps each
        /// returned row onto CollectionSearchResponseDto by column name.
        /// </summary>
        public async Task<List<CollectionSearchResponseDto>> ICMACollectionSearch(string strProfilerTraceLogTitle, string strConnectionString, int intAllowableTransactionTime, string strMethodName, string agenceCode, DateTime startDate, DateTime endDate)
        {
            List<CollectionSearchResponseDto> listResult = new List<CollectionSearchResponseDto>();

            // Dapper binds each @name here to the property of the same name in the object below.
            // The order written in this text is the order in which the procedure receives them.
            var template = "alkUPSPROD01spPaySlipSearchJsonBeta " +
                "@chrPayer,@chrAgencyEmailAddress,@chrAccountCodeList,@chrAgencyBranch,@dtStartPaymentDate,@dtEndPaymentDate,@chrRevenueBankAccountCode,@chrRevenueAccountCode," +
                "@strBankBranchAccountNumber,@strRevenueName";

            // The connection exists only for this call. Dapper opens it if it is closed, and the
            // using block disposes it once the rows are listed.
            using (var sqlConnection = new SqlConnection(strConnectionString))
            {
                listResult = sqlConnection.Query<CollectionSearchResponseDto>(template,
                    new { 
                        chrPayer = "",
                        chrAgencyEmailAddress = "",
                        chrAccountCodeList = "",
                        chrAgencyBranch = agenceCode,
                        dtStartPaymentDate = startDate,
                        dtEndPaymentDate = endDate,
                        chrRevenueBankAccountCode = " 2927",
                        chrRevenueAccountCode = "",
                        strBankBranchAccountNumber = "",
                        strRevenueName = ""
                    },
                    commandType: CommandType.Text).ToList();
            }

            return listResult;
        }

        public async Task<Response<VerifyReceiptsDetailsResponse>> VerifyReceiptsDetails(VerifyReceiptsDetailsQuery VerifyReceiptsDetailsRequest, CancellationToken cancellationToken) 
        {
            Response<VerifyReceiptsDetailsResponse> oResponse = new Response<VerifyReceiptsDetailsResponse>();
            VerifyReceiptsDetailsResponse verifyResponse = new VerifyReceiptsDetailsResponse();

            List<ReceiptsDetails> lstReceiptsDetails = new List<ReceiptsDetails>();
            ReceiptsDetails oReceiptsDetails = new ReceiptsDetails();

            // Each request item adds exactly one entry to the list, so the sent count always
            // equals the number of request items.
            foreach (var item in VerifyReceiptsDetailsRequest.receiptsDetailsRequest)
            {
                oReceiptsDetails = new ReceiptsDetails();

                // This is an inner join, so a collection report whose payment method code has no
                // PaymentMethods row is not returned, and that item is reported as not found.
                // FirstOrDefaultAsync takes a single row with no ordering, so when several reports
                // share a reference, which one is used is not fixed.
                var dbReceipt = await (from a in _context.CollectionReports
                                       join b in _context.PaymentMethods
on a.PaymentMethodCode equals b.PaymentMethodCode
                                       where a.PaymentRefNumber == item.PaymentRefNumber
                                       select new ReceiptsDetails()
                                       {
                                           PayerName = a.PayerName,
                                           PayerAddress = a.PayerAddress,
                                           Amount = a.Amount,
                                           PaymentDate = a.PaymentDate,
                                           PaymentRefNumber = a.PaymentRefNumber,
                                           ReceiptNo = a.IcmaReceipt,
                                           BankName = a.BankName,
                                           BranchName = a.BranchName,
                                           PaymentMethodName = b.PaymentMethodName,
                                           ChannelCode = a.ChannelCode,
                                           AgencyCode = a.AgencyCode,
                                           AgencyName = a.AgencyName,
                                           RevenueCode = a.RevenueCode,
                                           RevenueName = a.RevenueName,
                                           Message = "Receipt Request Matches.",
                                           IsValid = true
                                       }).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                if(dbReceipt != null)
                {
                    // For example, a request of 50 against a recorded 60 gives an entry with only
                    // the reference, the requested 50 and the mismatch message. The recorded
                    // details are not copied, and IsValid is not set here.
                    if(dbReceipt.Amount != item.PaymentAmount)
                    {
                        oReceiptsDetails.PaymentRefNumber = item.PaymentRefNumber;
                        oReceiptsDetails.Amount = item.PaymentAmount;
                        oReceiptsDetails.Message = "Receipt Request Mis-matched.";
                        lstReceiptsDetails.Add(oReceiptsDetails);
                    }
                    else
                    {
                        // On an exact amount match, the projected row is used as is, carrying
                        // IsValid true and the matches message.
                        lstReceiptsDetails.Add(dbReceipt);
                    }
                }
                else if(dbReceipt == null)
                {
                    oReceiptsDetails.PaymentRefNumber = item.PaymentRefNumber;
                    oReceiptsDetails.Amount = item.PaymentAmount;
                    oReceiptsDetails.Message = "Receipt Request Not Found.";
                    lstReceiptsDetails.Add(oReceiptsDetails);
                }
            }

            // Only matching entries with Amount above zero are counted. For example, receipts of
            // 100 (match), 50 (recorded 60) and 30 (not found) give sent 3, valid 1 and total 100.
            verifyResponse = new VerifyReceiptsDetailsResponse()
            {
                TotalReceiptSentCount = lstReceiptsDetails.Count,
                TotalValidReceiptCount = lstReceiptsDetails.Where(x=> x.IsValid && x.Amount > 0).Count(),
                TotalValidAmount = lstReceiptsDetails.Where(x => x.IsValid && x.Amount > 0).Sum(x => x.Amount),
                receiptsDetails = lstReceiptsDetails
            };

            // Succeeded is true whatever the items' outcomes; each entry's Message and IsValid
            // carry its own result.
            oResponse.Succeeded = true;
            oResponse.Data = verifyResponse;
            return oResponse;
        }
    }
}
