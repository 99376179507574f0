/*
 * Serves payer payments and road-tax data from the collection database, and marks a payment as
 * pushed to the payers ledger. Each read method builds SQL text and runs it through the _dapper
 * helper on the DefaultConnection. It then filters and shapes the rows in memory and wraps them in
 * a Response whose Succeeded flag and Message show whether rows were found. The two road-tax
 * methods share one date window: a date-only string for yesterday and one for tomorrow, compared
 * against DateCreated or CreationTime. The update method works through the EF context rather than
 * Dapper and reports through a MessageClass status.
 */
using Dapper;
using Application.Dtos;
using Application.Queries;
using Application.Commands;
using Application.Interfaces;
using Infrastructure.Shared.Helpers;
using System.Collections.Generic;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Persistence.Contexts;
using System;
using System.Threading.Tasks;
using System.Threading;
using Application;
using System.Data;
using Domain.Entities;
using System.Globalization;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Gets a payer's unreversed payments for the configured merchant from both the main and
        /// the split collection reports. The one identifier in request.PayerUtin is matched against
        /// either the PayerID or the PayerUtin column, so callers can pass either kind of id. When
        /// neither table has a row, the result has Succeeded false, TotalCount 0 and null details.
        /// </summary>
        public async Task<Response<CollectionReportTaxSmartResponseDto>> GetAllPaymentDetailsByPayerIdAsync(GetPaymentDetailsByPayerIdQuery request, CancellationToken cancellationToken)
        {
            // The merchant code and the reversal flag are written into the SQL text; only the
            // payer identifier travels as a parameter.
            var query = $"SELECT PaymentRefNumber, PaymentDate, PayerID, PayerUtin, PayerName, ReceiptNo, IcmaReceipt, Amount, RevenueCode, RevenueName FROM [Collection].[CollectionReport] " +
                 $"WHERE MerchantCode = '{_appSettings.MerchantCode}' AND IsReversed = '{"0"}' AND ReversalId IS NULL AND (PayerID = @PayerUtin OR PayerUtin = @PayerUtin)";

            // Split rows count only when they carry a ParentPaymentRefNumber; otherwise the filter
            // matches the main query.
            var querySplitted = $"SELECT PaymentRefNumber, PaymentDate, PayerID, PayerUtin, PayerName, ReceiptNo, IcmaReceipt, Amount, RevenueCode, RevenueName FROM [Collection].[CollectionSplittedReport] " +
                 $"WHERE MerchantCode = '{_appSettings.MerchantCode}' AND IsReversed = '{"0"}' AND ReversalId IS NULL AND ParentPaymentRefNumber IS NOT NULL AND (PayerID = @PayerUtin OR PayerUtin = @PayerUtin)";

            // One parameter set serves both queries, since both refer to @PayerUtin.
            var parameters = new DynamicParameters();
            parameters.Add("PayerUtin", request.PayerUtin);

            var response = new Response<CollectionReportTaxSmartResponseDto>();
            var responseWrapper = new CollectionReportTaxSmartResponseDto();
            long? paymentTotalCount = 0;

            // Task.FromResult wraps a synchronous call, so each query runs to completion on the
            // calling thread before the await, one after the other.
            List<CollectionReport> collectionReports = await Task.FromResult(_dapper.GetAll<CollectionReport>(query, parameters, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
            List<CollectionReport> collectionReportsSplitted = await Task.FromResult(_dapper.GetAll<CollectionReport>(querySplitted, parameters, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
            // A payment found by both queries is kept once, matched by its PaymentRefNumber.
            List<CollectionReport> combinedCollectionReport = collectionReports.UnionBy(collectionReportsSplitted, x => x.PaymentRefNumber).ToList();

            if (!combinedCollectionReport.Any())
            {
                responseWrapper = new CollectionReportTaxSmartResponseDto { TotalCount = paymentTotalCount, collectionReportDetails = null };
                response.Succeeded = false;
                response.Message = "Record not found";
                response.Data = responseWrapper;
                return response;
            }

            // TotalCount is taken after deduplication: 3 main rows and 2 split rows that share one
            // reference give 4.
            paymentTotalCount = combinedCollectionReport.Count;
            List<CollectionReportTaxSmartDto> responseRecords = new(combinedCollectionReport.Count);
            // PayerId prefers PayerUtin and falls back to PayerID when that is null. ReceiptNo is
            // filled from IcmaReceipt, not from the ReceiptNo column. Amount.Value throws
            // InvalidOperationException for any row whose Amount is null.
            responseRecords.AddRange(combinedCollectionReport.Select(collectionReportDto => new CollectionReportTaxSmartDto
            {
                PayerName = collectionReportDto.PayerName,
                PayerId = collectionReportDto.PayerUtin ?? collectionReportDto.PayerID,
                PaymentRefNumber = collectionReportDto.PaymentRefNumber,
                RevenueCode = collectionReportDto.RevenueCode,
                RevenueName = collectionReportDto.RevenueName,
                Amount = collectionReportDto.Amount.Value,
                ReceiptNo = collectionReportDto.IcmaReceipt,
                PaymentDate = collectionReportDto.PaymentDate
            }));
            responseWrapper = new CollectionReportTaxSmartResponseDto { TotalCount = paymentTotalCount, collectionReportDetails = responseRecords };
            response.Succeeded = true;
            response.Message = "Record found";
            response.Data = responseWrapper;
            return response;
        }

        /// <summary>
        /// Returns up to 500 road-tax records not yet downloaded, plus up to 100 transaction
        /// details. IncludeBackLog chooses between two modes: in the first, every unsent record is
        /// eligible; in the second, only those created inside the yesterday-to-tomorrow window are
        /// eligible.
        /// </summary>
        public async Task<Response<PDMSRoadTaxesReport>> GetAllRoadTaxesForPdmsAsync(DownloadAllRoadTaxesPdmsQuery request, CancellationToken cancellationToken)
        {
            // The string keeps only the date; today 2024-05-10 gives "2024-05-09". The window
            // therefore spans yesterday and today.
            var yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The added tick is dropped by the date-only format, so on day D this gives D+1, read
            // as midnight. Used as an exclusive upper bound, it lets every time on day D pass.
            var tomorrow = DateTime.Today.AddDays(1).AddTicks(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            // The count covers the whole table, downloaded or not. It becomes TotalCount only once
            // unsent rows are found.
            var totalCountQuery = "SELECT COUNT(*) FROM dbo.RoadTaxesRecord";
            // '{0}' interpolates the integer 0, so the flag is compared with the literal '0'.
            var query = $"SELECT * FROM dbo.RoadTaxesRecord WHERE IsDownloadedToPDMS = '{0}'";

            var response = new Response<PDMSRoadTaxesReport>();
            var responseWrapper = new PDMSRoadTaxesReport();
            long? recordTotalCount = 0;

            var recordCount = await Task.FromResult(_dapper.QuerySingle<int>(totalCountQuery, null, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

            List<Domain.Entities.RoadTaxesRecord> records = await Task.FromResult(_dapper.GetAll<Domain.Entities.RoadTaxesRecord>(query, null, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
            // With no unsent rows at all, the result has Succeeded false and TotalCount stays 0,
            // even when the table has rows.
            if (!records.Any())
            {
                responseWrapper = new PDMSRoadTaxesReport { TotalCount = recordTotalCount, roadTaxesDetails = null, roadTaxesTransactionDetails = null };
                response.Succeeded = false;
                response.Message = "Record not found";
                response.Data = responseWrapper;
                return response;
            }

            recordTotalCount = recordCount;
            List<Domain.Entities.RoadTaxesRecord> roadTaxesDetailsList = new();

            if (request.IncludeBackLog)
            {
                // In backlog mode all unsent rows are sorted by IssueDate, newest first, and the
                // first 500 are kept.
                roadTaxesDetailsList = records.Distinct().OrderByDescending(x => x.IssueDate).Take(500).ToList();
            }
            else
            {
                // Within the date window, the 500 with the latest IssueDate are kept, as with
                // backlog.
                roadTaxesDetailsList = records.Distinct().Where(x => x.DateCreated >= Convert.ToDateTime(yesterday) && x.DateCreated < Convert.ToDateTime(tomorrow) && x.IsDownloadedToPDMS == false).OrderByDescending(x => x.IssueDate).Take(500).ToList();
            }
            // The capacity is sized from every fetched record, not from the kept ones; it only
            // reserves space.
            List<PDMSRoadTaxesDto> roadTaxesDtos = new(records.Count);

            // If records exist but none pass the filter, control skips to the success branch at
            // the end, which returns null lists.
            if (roadTaxesDetailsList.Any())
            {
                roadTaxesDtos.AddRange(roadTaxesDetailsList.Select(record => new PDMSRoadTaxesDto
                {
                    PaymentRefNumber = record.PaymentRefNumber,
                    Amount = record.Amount,
                    Name = record.Name,
                    PayerAddress = record.Address,
                    RevenueName = record.RevenueName,
                    RevenueCode = record.RevenueCode,
                    AgencyName = record.AgencyName,
                    AgencyCode = record.AgencyCode,
                    DateCreated = record.DateCreated,
                    TransactionRefNo = record.TransactionRefNo,
                    Phone = record.Phone,
                    VehicleNo = record.VehicleNo,
                    VehicleType = record.VehicleType,
                    VehicleMake = record.VehicleMake,
                    VehicleModel = record.VehicleModel,
                    VehicleColor = record.VehicleColor,
                    VehicleEngineNo = record.VehicleEngineNo,
                    VehicleChasisNo = record.VehicleChasisNo,
                    StateRegistered = record.StateRegistered,
                    OwnersStateofResidence = record.OwnersStateofResidence,
                    ProcessingPoint = record.ProcessingPoint,
                    EngineCapacity = record.EngineCapacity,
                    IssueDate = record.IssueDate,
                    ExpiryDate = record.ExpiryDate,
                    TransDate = record.TransDate
                }));

                // The detail query follows the same mode as the records, but it is not joined to
                // them. Details are chosen by their own flag and date, so they may belong to
                // records outside the kept 500.
                var transactionDetailsQuery = "";

                if (request.IncludeBackLog)
                {
                    transactionDetailsQuery = $"SELECT * FROM dbo.RoadTaxesTransactionDetails WHERE IsDownloadedToPDMS = '{0}'";
                }
                else
                {
                    // The window reuses the same date strings, this time compared with
                    // CreationTime inside SQL.
                    transactionDetailsQuery = $"SELECT * FROM dbo.RoadTaxesTransactionDetails WHERE CreationTime >= '{yesterday}' AND CreationTime < '{tomorrow}' AND IsDownloadedToPDMS = '{0}'";
                }
                List<Domain.Entities.RoadTaxesTransactionDetails> transactionDetails = await Task.FromResult(_dapper.GetAll<Domain.Entities.RoadTaxesTransactionDetails>(transactionDetailsQuery, null, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
                List<RoadTaxesTransactionsDetailDto> transactionDetailDtos = new(transactionDetails.Count);

                if (transactionDetails.Any())
                {
                    // Only the first 100 rows are mapped, in whatever order the database returned
                    // them, since the query has no ORDER BY. Amount is converted to double.
                    transactionDetailDtos.AddRange(transactionDetails.Take(100).Select(record => new RoadTaxesTransactionsDetailDto
                    {
                        ProductCode = record.ProductCode,
                        ProductName = record.ProductName,
                        Amount = (double)record.Amount,
                        TransactionRefNo = record.TransactionRefNo,
                        ProductPaymentRefNumber = record.ProductPaymentRefNumber,
                        CreationTime = record.CreationTime
                    }));
                }

                // TotalCount still reports the count of the whole record table, not the number of
                // records returned.
                responseWrapper = new PDMSRoadTaxesReport { TotalCount = recordTotalCount, roadTaxesDetails = roadTaxesDtos, roadTaxesTransactionDetails = transactionDetailDtos };
                response.Succeeded = true;
                response.Message = "Record found";
                response.Data = responseWrapper;
                return response;
            }
            // Unsent rows exist but none fall in the window. This still reports Succeeded true
            // with "Record found", so callers must check for the null lists.
            responseWrapper = new PDMSRoadTaxesReport { TotalCount = recordTotalCount, roadTaxesDetails = null, roadTaxesTransactionDetails = null };
            response.Succeeded = true;
            response.Message = "Record found";
            response.Data = responseWrapper;
            return response;

        }

        /// <summary>
        /// Follows the road-tax method but for transaction details alone. The SQL already limits
        /// the rows to 500, and no 100-row cap applies.
        /// </summary>
        public async Task<Response<PDMSRoadTaxesDetailsReport>> GetAllRoadTaxesDetailsForPdmsAsync(DownloadAllRoadTaxesDetailsPdmsQuery request, CancellationToken cancellationToken)
        {
            var yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var tomorrow = DateTime.Today.AddDays(1).AddTicks(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Counts every detail row, downloaded or not; this becomes TotalCount only when unsent
            // rows exist.
            var totalCountQuery = "SELECT COUNT(*) FROM dbo.RoadTaxesTransactionDetails";
            // SQL TOP 500 takes the 500 newest unsent rows before the in-memory filter.
            var query = $"SELECT TOP 500* FROM dbo.RoadTaxesTransactionDetails WHERE IsDownloadedToPDMS = '{0}' ORDER BY CreationTime DESC";
            var response = new Response<PDMSRoadTaxesDetailsReport>();
            var responseWrapper = new PDMSRoadTaxesDetailsReport();
            long? recordTotalCount = 0;

            var recordCount = await Task.FromResult(_dapper.QuerySingle<int>(totalCountQuery, null, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

            List<Domain.Entities.RoadTaxesTransactionDetails> transactionDetails = await Task.FromResult(_dapper.GetAll<Domain.Entities.RoadTaxesTransactionDetails>(query, null, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
            // No unsent details: Succeeded false and TotalCount stays 0.
            if (!transactionDetails.Any())
            {
                responseWrapper = new PDMSRoadTaxesDetailsReport { TotalCount = recordTotalCount, roadTaxesTransactionDetails = null };
                response.Succeeded = false;
                response.Message = "Record not found";
                response.Data = responseWrapper;
                return response;
            }

            recordTotalCount = recordCount;
            List<Domain.Entities.RoadTaxesTransactionDetails> roadTaxesDetailsList = new();
            if (request.IncludeBackLog)
            {
                // The fetched set already holds at most 500 rows sorted by CreationTime, so this
                // sort and Take restate what SQL did.
                roadTaxesDetailsList = transactionDetails.Distinct().OrderByDescending(x => x.CreationTime).Take(500).ToList();
            }
            else
            {
                // Window mode has no Take of its own; it is bounded by the SQL TOP 500. If more
                // than 500 unsent rows exist, only rows among the newest 500 can pass the window.
                roadTaxesDetailsList = transactionDetails.Distinct().Where(x => x.CreationTime >= Convert.ToDateTime(yesterday) && x.CreationTime < Convert.ToDateTime(tomorrow) && x.IsDownloadedToPDMS == false).OrderByDescending(x => x.CreationTime).ToList();
            }
            // Capacity is sized from all fetched rows, which is at most 500.
            List<RoadTaxesTransactionsDetailDto> transactionDetailDtos = new(transactionDetails.Count);

            if (roadTaxesDetailsList.Any())
            {
                transactionDetailDtos.AddRange(roadTaxesDetailsList.Select(record => new RoadTaxesTransactionsDetailDto
                {
                    ProductCode = record.ProductCode,
                    ProductName = record.ProductName,
                    Amount = (double)record.Amount,
                    TransactionRefNo = record.TransactionRefNo,
                    ProductPaymentRefNumber = record.ProductPaymentRefNumber,
                    CreationTime = record.CreationTime
                }));

                // TotalCount is the whole table's count, while the list holds only the rows that
                // passed the filter.
                responseWrapper = new PDMSRoadTaxesDetailsReport { TotalCount = recordTotalCount, roadTaxesTransactionDetails = transactionDetailDtos };
                response.Succeeded = true;
                response.Message = "Record found";
                response.Data = responseWrapper;
                return response;
            }
            // Unsent rows exist but none fall inside the window. This reports success with a null
            // list, as the road-tax method does.
            responseWrapper = new PDMSRoadTaxesDetailsReport { TotalCount = recordTotalCount, roadTaxesTransactionDetails = null };
            response.Succeeded = true;
            response.Message = "Record found";
            response.Data = responseWrapper;
            return response;

        }

        /// <summary>
        /// Sets IsPushedToPayersLedger on a collection report row found by PaymentRefNumber. The
        /// rows are loaded through the EF context so that the change is tracked and written by the
        /// save call.
        /// </summary>
        public async Task<MessageClass> UpdatePushedToPayersLedgerStatus(PushedToPayersLedgerStatusCommand request, CancellationToken cancellationToken)
        {
            MessageClass response = new();

            try
            {
                // Every row with the reference is loaded, although only one is changed below.
                var records = await _context.CollectionReports.Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync().ConfigureAwait(false);

                // An unknown reference returns Failure before anything is saved.
                if (!records.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = "Payment Reference No Not Found.";
                    return response;
                }

                // When several rows share the reference, only the first one returned is flagged.
                // FirstOrDefault cannot yield null here, because the list was just checked as
                // non-empty.
                records.FirstOrDefault().IsPushedToPayersLedger = true;
                // A positive result from SaveChangeAsync counts as success; zero falls through to
                // the failure message below.
                if (await _context.SaveChangeAsync() > 0)
                {
                    response.StatusId = ResponseMessage.Success;
                    response.StatusMessage = "Record updated successfully in collection database.";
                    return response;
                }
                response.StatusId = ResponseMessage.Failure;
                response.StatusMessage = "Unable to update record in collections table successfully";
            }
            catch (Exception ex)
            {
                // Any exception, including a database error, becomes a Failure whose message is
                // whatever ex.Output() builds; nothing is rethrown.
                string message = ex.Output();
                response.StatusId = ResponseMessage.Failure;
                response.StatusMessage = message;
                return response;
            }
            // Reached only when the save returned zero, carrying the failure status set just
            // above.
            return response;
        }
    }
}
