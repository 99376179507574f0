/*
 * Finds the latest payment for a customer id and wraps it in a response. Road tax records are
 * searched first, matched on transaction reference. Collection reports are searched only when no
 * road tax record matches, matched on assessment number. Any exception becomes a failed response
 * carrying the exception's message instead of being thrown.
 */
using Application.Exceptions;
using Application.Interfaces;
using Application.Interfaces.Repositories;
using Application.Models.AutoRegPaymentNotification;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Constant;
using Microsoft.Extensions.Options;
using Application;
using Application.Models.RoadTaxesRequests;
using Infrastructure.Shared.Helpers;
using Application.Dtos;
using Application.Models.TransactionReportModel;
using Application.Models;
using Application.Models.VerifyVehicleResponse;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        public async Task<Response<RoadTaxesPaymentNotificationOnDemand>> GetRoadTaxesAutoRegPaymentAsync(string customerId, CancellationToken cancellationToken)
        {
            var autoRegPaymentResponse = new Response<RoadTaxesPaymentNotificationOnDemand>();

            try
            {
                // Distinct drops rows that repeat all four projected values, and sorting by
                // IssueDate descending puts the newest payment first, so taking the first row
                // picks the most recent one.
                var record = await _context.RoadTaxesRecords.Where(a => a.TransactionRefNo == customerId.Trim()).Select(a => new { a.PaymentRefNumber, a.TransactionRefNo, a.IssueDate, a.Amount }).Distinct().OrderByDescending(x => x.IssueDate).ToListAsync(cancellationToken).ConfigureAwait(false);

                if (!record.Any())
                {
                    // The same newest-first pick as above, but matched on AssessmentNo and ordered
                    // by CreatedDate.
                    var report = await _context.CollectionReports.Where(a => a.AssessmentNo == customerId.Trim()).Select(a => new { a.PaymentRefNumber, a.AssessmentNo, a.CreatedDate, a.Amount }).Distinct().OrderByDescending(x => x.CreatedDate).ToListAsync().ConfigureAwait(false);

                    if (!report.Any())
                    {
                        // Neither source matched, so the response reports failure and its Data is
                        // never set.
                        autoRegPaymentResponse.Succeeded = false;
                        autoRegPaymentResponse.Message = $"No Payment Found For Customer Id - {customerId}";
                        return autoRegPaymentResponse;
                    }

                    // The list is known to be non-empty here, so item is never null.
                    var item = report.FirstOrDefault();

                    var response = new RoadTaxesPaymentNotificationOnDemand()
                    {
                        Source = _appSettings.AutoRegSourceName,
                        TotalAmount = (double?)item?.Amount,
                        CustomerId = customerId,
                        PaymentRefNumber = item?.PaymentRefNumber
                    };

                    autoRegPaymentResponse.Succeeded = true;
                    autoRegPaymentResponse.Message = $"Payment Found For Customer Id - {customerId}";
                    autoRegPaymentResponse.Data = response;
                    return autoRegPaymentResponse;
                }
                // Reached only when at least one road tax record matched, so payment holds the
                // newest of them.
                var payment = record.FirstOrDefault();
                var singlePayment = new RoadTaxesPaymentNotificationOnDemand()
                {
                    Source = _appSettings.AutoRegSourceName,
                    TotalAmount = (double?)payment?.Amount,
                    CustomerId = customerId,
                    PaymentRefNumber = payment?.PaymentRefNumber
                };

                autoRegPaymentResponse.Succeeded = true;
                autoRegPaymentResponse.Message = $"Payment Found For Customer Id - {customerId}";
                autoRegPaymentResponse.Data = singlePayment;
            }
            catch (Exception exception)
            {
                // The exception is not rethrown, so callers see only Succeeded false and this
                // message.
                var message = exception.Output();

                autoRegPaymentResponse.Succeeded = false;
                autoRegPaymentResponse.Message = message;
                return autoRegPaymentResponse;
            }
            // Only the road tax path falls through to this return.
            return autoRegPaymentResponse;
        }
    }
}
