/*
 * Reads collection-report and vehicle-ownership rows and shapes them into response objects for a
 * PDMS feed and for external-party pulls. The feed methods run a raw SQL count and a raw SQL fetch
 * of up to 500 rows through the _dapper helper. They then narrow those rows in memory, by a date
 * window or by references already pulled, and map what remains to DTOs. The pagination method
 * instead pages through the EF context. Each query method fills a Response with Succeeded, a
 * message and a DTO holding a total and a detail list. That list is null whenever no rows remain,
 * except in the pagination method, which returns an empty list; no flags such as
 * IsDownloadedToPDMS are changed here.
 */
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Response;
using Dapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {

        /// <summary>
        /// Returns up to 500 of this merchant's unreversed rows not yet downloaded to PDMS. With
        /// IncludeBackLog every fetched row is kept, newest CreatedDate first; otherwise only rows
        /// whose PaymentDate falls in the yesterday-to-today window are kept. TotalCount is the
        /// merchant's count of all unreversed rows, downloaded or not, and stays 0 when the fetch
        /// returns nothing.
        /// </summary>
        public async Task<Response<PDMSCollectionReportDto>> GetAllPaymentsForPdmsAsync(GetAllPaymentsForPdmsQuery request, CancellationToken cancellationToken)
        {
            // The values are formatted as dates only, so the window edges fall on midnight, from
            // yesterday up to tomorrow.
            var yesterdayDate = DateTime.Today.AddDays(-1);
            // The invariant culture keeps the string in yyyy-MM-dd form, which the filter below
            // converts back to a DateTime at midnight of that day.
            string yesterday = yesterdayDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            // AddTicks moves one second past midnight, but the date-only format discards the time,
            // so the string is simply tomorrow's date.
            var tomorrowDate = DateTime.Today.AddDays(1).AddTicks(TimeSpan.TicksPerSecond);
            string tomorrow = tomorrowDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

            //Get Feed
            var query = $"SELECT TOP 500* " +
                $"FROM Collection.CollectionReport " +
                $"WHERE MerchantCode = '{_appSettings.MerchantCode}' " +
                $"AND IsReversed = '0' " +
                $"AND IsDownloadedToPDMS = '0' " +
                $"ORDER BY PaymentDate DESC";


            //Get Count
            var countQuery = $"SELECT COUNT(*) " +
                $"FROM Collection.CollectionReport " +
                $"WHERE MerchantCode = '{_appSettings.MerchantCode}' " +
                $"AND IsReversed = '0'";

            var value = new Response<PDMSCollectionReportDto>();
            var payments = new PDMSCollectionReportDto();
            long? paymentTotalCount = 0;
            

            // QuerySingle runs synchronously and Task.FromResult only wraps its result, so the
            // await completes at once and the count finishes before the fetch starts.
            int collectionReportsCount = await Task.FromResult(_dapper.QuerySingle<int>(countQuery, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
            


            // The fetch is likewise synchronous. Its result supplies Any and Count and is
            // enumerated again by the branches below.
            var collectionReports = await Task.FromResult(_dapper.GetAll<CollectionReport>(query, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
          
            // An empty fetch fails with TotalCount 0, because paymentTotalCount is only set from
            // the count query in the else branch, even when the merchant has older downloaded
            // rows.
            if (!collectionReports.Any())
            {
                payments = new PDMSCollectionReportDto()
                {
                    TotalCount = paymentTotalCount,
                    collectionReportDetails = null
                };
                value.Succeeded = false;
                value.Message = "Record not found";
                value.Data = payments;
                return value;
            }
            else
            {
                paymentTotalCount = collectionReportsCount;
                var collectionReportDetails = new List<CollectionReport>();
                // Backlog mode ignores the date window. It keeps every fetched row, reorders by
                // CreatedDate and caps at 500, a cap the SQL's TOP 500 already meets.
                if (request.IncludeBackLog)
                {
                    collectionReportDetails = collectionReports.Distinct().
                        OrderByDescending(x => x.CreatedDate).Take(500).
                        ToList();
                }
                else
                {
                    // Rows are already limited to this merchant and not downloaded, so the extra
                    // checks here only narrow by PaymentDate. The window starts at midnight
                    // yesterday and ends before midnight tomorrow. For a run on the 10th, it keeps
                    // payments from the 9th through the 10th. Take runs before the sort, so it
                    // keeps the first 500 rows in PaymentDate order, not the newest by CreatedDate.
                    collectionReportDetails = collectionReports.Where(x => x.MerchantCode == _appSettings.MerchantCode && x.PaymentDate >= Convert.ToDateTime(yesterday) && x.PaymentDate < Convert.ToDateTime(tomorrow) && x.IsDownloadedToPDMS == false).Distinct().
                           Take(500).OrderByDescending(x => x.CreatedDate).
                           ToList();
                }

                // Capacity is the number fetched, which is an upper bound on the rows kept.
                var collectionReportDetailsDto = new List<CollectionReportDetails>(collectionReports.Count);
                
                // When rows were fetched but none fall in the window, the call still succeeds with
                // "Record found", a real TotalCount and a null detail list, so callers must check
                // the list as well as Succeeded.
                if (collectionReportDetails.Any())
                {
                    collectionReportDetailsDto.AddRange(collectionReportDetails.Select(ToCollectionReportDetails));
                    payments = new PDMSCollectionReportDto()
                    {
                        TotalCount = paymentTotalCount,
                        collectionReportDetails = collectionReportDetailsDto
                    };
                    value.Succeeded = true;
                    value.Message = "Record found";
                    value.Data = payments;
                    return value;
                }
                else
                {
                    payments = new PDMSCollectionReportDto()
                    {
                        TotalCount = paymentTotalCount,
                        collectionReportDetails = null
                    };
                    value.Succeeded = true;
                    value.Message = "Record found";
                    value.Data = payments;
                    return value;
                }
             }
        }


        /// <summary>
        /// One page of the merchant's unreversed collection rows, newest payment first, with the
        /// merchant's total unreversed count. Page numbers start at 1.
        /// </summary>
        public async Task<Response<PDMSCollectionReportDto>> GetAllPaymentsWithPaginationAsync(GetAllPaymentsWithPaginationQuery request, CancellationToken cancellationToken)
        {
            // The same filtered query feeds both the count and the page, so both apply the same
            // merchant and reversal conditions; each await runs its own statement.
            var payments = _context.CollectionReports.Where(x => x.MerchantCode == _appSettings.MerchantCode && !x.IsReversed);
            var paymentTotalCount = await payments.LongCountAsync(cancellationToken);
            // Clamping to at least 1 keeps a zero or negative size from giving an empty Take or a
            // negative Skip, and the page number is clamped the same way. With PageNumber 3 and
            // PageSize 20 it skips 40 rows and takes 20; PageNumber 0 is treated as 1.
            var pageSize = Math.Max(1, request.PageSize);
            var page = await payments.OrderByDescending(x => x.PaymentDate)
                .Skip((Math.Max(1, request.PageNumber) - 1) * pageSize).Take(pageSize)
                .ToListAsync(cancellationToken);
            var collectionReportDetails = page.Select(ToCollectionReportDetails).ToList();
            var data = new PDMSCollectionReportDto { TotalCount = paymentTotalCount, collectionReportDetails = collectionReportDetails };
            // An empty page, including one past the last, reports failure but still carries the
            // total count and an empty, non-null list.
            return collectionReportDetails.Any()
                ? new Response<PDMSCollectionReportDto>(data, true, "Record found")
                : new Response<PDMSCollectionReportDto>(data, false, "Record not found");
        }

        /// <summary>
        /// Copies the report fields into the feed's detail shape, renaming ChannelCode to
        /// ChannelOfPayment and ReceiptNo to IcmaReceipt. The PDMS feed and the pagination method
        /// both pass it to Select as a method group.
        /// </summary>
        private static CollectionReportDetails ToCollectionReportDetails(CollectionReport collectionReportDto)
        {
            return new CollectionReportDetails
            {
                PayerName = collectionReportDto.PayerName,
                PayerUtin = collectionReportDto.PayerUtin,
                PaymentRefNumber = collectionReportDto.PaymentRefNumber,
                AgencyCode = collectionReportDto.AgencyCode,
                AgencyName = collectionReportDto.AgencyName,
                RevenueCode = collectionReportDto.RevenueCode,
                RevenueName = collectionReportDto.RevenueName,
                Amount = collectionReportDto.Amount,
                BankName = collectionReportDto.BankName,
                ChannelOfPayment = collectionReportDto.ChannelCode,
                IcmaReceipt = collectionReportDto.ReceiptNo,
                PayerAddress = collectionReportDto.PayerAddress,
                PaymentDate = collectionReportDto.PaymentDate,
                BranchName = collectionReportDto.BranchName,
                PostedBy = collectionReportDto.PostedBy,
                CreatedDate = collectionReportDto.CreatedDate
            };
        }

        /// <summary>
        /// Feeds up to 500 vehicle-ownership rows not yet downloaded to PDMS. Unlike the payment
        /// feed it has no merchant condition, and TotalCount counts every row in the table,
        /// downloaded or not. The date window and the backlog switch work as in the payment feed,
        /// but both use ReceivedOn.
        /// </summary>
        public async Task<Response<FRSCVehicleOwnershipDto>> GetAllFRSCVehicleOwnershipForPdmsAsync(GetAllFRSCVehicleOwnershipForPdmsQuery request, CancellationToken cancellationToken)
        {
            var yesterdayDate = DateTime.Today.AddDays(-1);
            string yesterday = yesterdayDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            // As in the payment feed, the date-only format drops the extra second; for a run on
            // the 10th the bounds are the 9th and the 11th.
            var tomorrowDate = DateTime.Today.AddDays(1).AddTicks(TimeSpan.TicksPerSecond);
            string tomorrow = tomorrowDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

            //Get Feed
            var query = "SELECT TOP 500* " +
                "FROM Collection.FRSCVehicleOwnership " +
                "WHERE IsDownloadedToPDMS = '0' " +
                "ORDER BY ReceivedOn DESC";


            //Get Count
            var countQuery = "SELECT COUNT(*) " +
                "FROM Collection.FRSCVehicleOwnership";

            var value = new Response<FRSCVehicleOwnershipDto>();
            var payments = new FRSCVehicleOwnershipDto();
            long? paymentTotalCount = 0;


            int collectionReportsCount = await Task.FromResult(_dapper.QuerySingle<int>(countQuery, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);


            var collectionReports = await Task.FromResult(_dapper.GetAll<FRSCVehicleOwnership>(query, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
            
            // An empty fetch fails with TotalCount 0, because the table count is only copied in
            // when rows were fetched.
            if (!collectionReports.Any())
            {
                payments = new FRSCVehicleOwnershipDto()
                {
                    TotalCount = paymentTotalCount,
                    FRSCVehicleOwnershipPulledDetails = null
                    
                };
                value.Succeeded = false;
                value.Message = "Record not found";
                value.Data = payments;
                return value;
            }
            else
            {
                paymentTotalCount = collectionReportsCount;

                var collectionReportDetails = new List<FRSCVehicleOwnership>();
                // Backlog mode skips the window and keeps the fetched rows in ReceivedOn order,
                // newest first.
                if (request.IncludeBackLog)
                {
                    collectionReportDetails = collectionReports.Distinct().
                        OrderByDescending(x => x.ReceivedOn).Take(500).
                        ToList();
                }
                else
                {
                    // The window runs from midnight yesterday up to midnight tonight, applied to
                    // ReceivedOn. Take runs before the sort, so the 500 kept rows follow the SQL's
                    // ReceivedOn order.
                    collectionReportDetails = collectionReports.Where(x => x.ReceivedOn >= Convert.ToDateTime(yesterday) && x.ReceivedOn < Convert.ToDateTime(tomorrow) && x.IsDownloadedToPDMS == false).Distinct().
                           Take(500).OrderByDescending(x => x.ReceivedOn).
                           ToList();
                }

                var collectionReportDetailsDto = new List<FRSCVehicleOwnershipPulled>(collectionReports.Count);

                // Rows fetched but outside the window still give Succeeded true and "Record
                // found", with a null list.
                if (collectionReportDetails.Any())
                {
                    // The mapping also passes IsDownloadedToPDMS through, and it is false for
                    // every fetched row because the SQL filters on it.
                    collectionReportDetailsDto.AddRange(collectionReportDetails.Select(collectionReportDto => new FRSCVehicleOwnershipPulled
                    {
                        CustomerName = collectionReportDto.CustomerName,
                        CustomerPhoneNumber = collectionReportDto.CustomerPhoneNumber,
                        Amount = collectionReportDto.Amount,
                        Reference = collectionReportDto.Reference,
                        ServiceName = collectionReportDto.ServiceName,
                        PlateNumber = collectionReportDto.PlateNumber,
                        VehicleMake = collectionReportDto.VehicleMake,
                        VehicleModel = collectionReportDto.VehicleModel,
                        VehicleCategory = collectionReportDto.VehicleCategory,
                        VehicleType = collectionReportDto.VehicleType,
                        ServiceDate = collectionReportDto.ServiceDate,
                        CustomerAddress = collectionReportDto.CustomerAddress,
                        Center = collectionReportDto.Center,
                        ReceivedOn = collectionReportDto.ReceivedOn,
                        IsDownloadedToPDMS = collectionReportDto.IsDownloadedToPDMS
                    }));
                    payments = new FRSCVehicleOwnershipDto()
                    {
                        TotalCount = paymentTotalCount,
                        FRSCVehicleOwnershipPulledDetails = collectionReportDetailsDto
                    };
                    value.Succeeded = true;
                    value.Message = "Record found";
                    value.Data = payments;
                    return value;
                }
                else
                {
                    payments = new FRSCVehicleOwnershipDto()
                    {
                        TotalCount = paymentTotalCount,
                        FRSCVehicleOwnershipPulledDetails = null
                    };
                    value.Succeeded = true;
                    value.Message = "Record found";
                    value.Data = payments;
                    return value;
                }


                
            }
        }

        /// <summary>
        /// Returns up to 500 of the merchant's unreversed rows whose CreatedDate lies between the
        /// request's start and end, both ends inclusive. TotalAvailableRecord is the merchant's
        /// count of all unreversed rows regardless of date, and TotalPulledRecord is how many rows
        /// are returned.
        /// </summary>
        public async Task<Response<PaymentsPulledDto>> GetPaymentsForExternalPartyAsync(GetPaymentsForExternalPartyQuery request, CancellationToken cancellationToken)
        {
            var startDate = Convert.ToDateTime(request.StartDate);
            // Millisecond precision keeps the caller's time of day, so a start of 08:30 excludes
            // rows created earlier that morning. This differs from the date-only bounds the other
            // methods use.
            string startDate1 = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);
            var endDate = Convert.ToDateTime(request.EndDate);
            string endDate1 = endDate.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);

            //Get Count
            var countQuery = $"SELECT COUNT(*) " +
                $"FROM Collection.CollectionReport " +
                $"WHERE MerchantCode = '{_appSettings.MerchantCode}' " +
                $"AND IsReversed = '0'";

            //Get Feed
            var query = $"SELECT TOP 500 PayerName, PayerUtin, PaymentRefNumber, AgencyCode, AgencyName, " +
                $"RevenueCode, RevenueName, Amount, BankName, BranchName, ReceiptNo, PayerAddress, " +
                $"PaymentDate, CreatedDate, PostedBy, ChannelCode " +
                $"FROM Collection.CollectionReport " +
                $"WHERE CreatedDate >= '{startDate1}' " +
                $"AND CreatedDate <= '{endDate1}' " +
                $"AND MerchantCode = '{_appSettings.MerchantCode}' " +
                $"AND IsReversed = '0'"; ;

            var value = new Response<PaymentsPulledDto>();
            var payments = new PaymentsPulledDto();
            long? paymentTotalCount = 0;
            // Both Dapper calls run synchronously inside Task.FromResult, the count first.
            int collectionReportsCount = await Task.FromResult(_dapper.QuerySingle<int>(countQuery, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
            var collectionReports = await Task.FromResult(_dapper.GetAll<CollectionReport>(query, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
            // This early exit fires only when the merchant has rows somewhere. When it has none,
            // the code falls through and the else branch below returns the same failure, so an
            // empty range always fails with TotalAvailableRecord 0.
            if (!collectionReports.Any() && collectionReportsCount > 0)
            {
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = paymentTotalCount,
                    CollectionReportDetails = null
                };
                value.Succeeded = false;
                value.Message = "Record not found";
                value.Data = payments;
                return value;
            }
            // Take runs before the sort, so the kept rows are the first 500 in the order the
            // database returned them, then ordered newest PaymentDate first.
            var collectionReportDetails = collectionReports.Distinct().
                                Take(500).OrderByDescending(x => x.PaymentDate).ToList();


            var collectionReportDetailsDto = new List<CollectionReportPulled>(collectionReportDetails.Count);
            if (collectionReportDetails.Any())
            {
                // CreatedDate is exposed to the caller as NotificationDate.
                collectionReportDetailsDto.AddRange(collectionReportDetails.Select(collectionReportDto => new CollectionReportPulled
                {
                    PayerName = collectionReportDto.PayerName,
                    PayerUtin = collectionReportDto.PayerUtin,
                    PayerAddress = collectionReportDto.PayerAddress,
                    PaymentRefNumber = collectionReportDto.PaymentRefNumber,
                    PaymentDate = collectionReportDto.PaymentDate,
                    NotificationDate = collectionReportDto.CreatedDate,
                    AgencyCode = collectionReportDto.AgencyCode,
                    AgencyName = collectionReportDto.AgencyName,
                    RevenueCode = collectionReportDto.RevenueCode,
                    RevenueName = collectionReportDto.RevenueName,
                    Amount = collectionReportDto.Amount,
                    BankName = collectionReportDto.BankName,
                    BranchName = collectionReportDto.BranchName,
                    ChannelOfPayment = collectionReportDto.ChannelCode,
                    PostedBy = collectionReportDto.PostedBy
                    
                }));
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = collectionReportsCount,
                    TotalPulledRecord = collectionReportDetailsDto.Count,
                    CollectionReportDetails = collectionReportDetailsDto
                };
                value.Succeeded = true;
                value.Message = "Record found";
                value.Data = payments;
                return value;
            }
            else
            {
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = paymentTotalCount,
                    CollectionReportDetails = null
                };
                value.Succeeded = false;
                value.Message = "Record not found";
                value.Data = payments;
                return value;
            }
        }

        /// <summary>
        /// Fetches up to 500 unreversed merchant rows in a widened PaymentDate window and keeps the
        /// first 100. It then drops any row whose PaymentRefNumber this partner has already pulled,
        /// according to TransactionsPulledDetails. TotalAvailableRecord is the number of rows
        /// fetched, not a table count.
        /// </summary>
        public async Task<Response<PaymentsPulledDto>> GetPaymentsForExternalParty1Async(GetPaymentsForExternalPartyQuery request, CancellationToken cancellationToken)
        {
            // The window starts a day early and runs through the end date. A start of the 5th and
            // an end of the 7th give 4th <= PaymentDate < 8th, because the added second is lost
            // when the date is formatted.
            var yesterdayDate = Convert.ToDateTime(request.StartDate).AddDays(-1);
            string yesterday = yesterdayDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            var tomorrowDate = Convert.ToDateTime(request.EndDate).AddDays(1).AddTicks(TimeSpan.TicksPerSecond);
            string tomorrow = tomorrowDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

            //Get Feed
            var query = $"SELECT TOP 500 PayerName, PayerUtin, PaymentRefNumber, AgencyCode, AgencyName, " +
                $"RevenueCode, RevenueName, Amount, BankName, BranchName, ReceiptNo, PayerAddress, " +
                $"PaymentDate, PostedBy, ChannelCode " +
                $"FROM Collection.CollectionReport " +
                $"WHERE PaymentDate >= '{yesterday}' " +
                $"AND PaymentDate < '{tomorrow}' " +
                $"AND MerchantCode = '{_appSettings.MerchantCode}' " +
                $"AND IsReversed = '0'";

            var value = new Response<PaymentsPulledDto>();
            var payments = new PaymentsPulledDto();
            long? paymentTotalCount = 0;

            // Only this partner's reference numbers within the window are loaded, which is all the
            // membership test below needs. This EF query is awaited before the Dapper fetch runs.
            List<string> transactionsPulledDetails = await _context.TransactionsPulledDetails.Where(x => x.PartnerCode == request.PartnerCode && x.PaymentDate >= Convert.ToDateTime(yesterday) && x.PaymentDate < Convert.ToDateTime(tomorrow)).Distinct().OrderByDescending(x => x.PaymentDate).
                Select(y => y.PaymentRefNumber).ToListAsync().ConfigureAwait(false);


            var collectionReports = await Task.FromResult(_dapper.GetAll<CollectionReport>(query, null, commandType: CommandType.Text, connecString: _appSettings.DefaultConnection)).ConfigureAwait(false);
            // An empty fetch fails before the pulled references are used.
            if (!collectionReports.Any())
            {
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = paymentTotalCount,
                    CollectionReportDetails = null
                };
                value.Succeeded = false;
                value.Message = "Record not found";
                value.Data = payments;
                return value;
            }
            // Take(100) runs before the sort and before the pulled-reference filter. At most 100
            // rows can be returned, and rows beyond the first 100 are not considered even when
            // some of those 100 are removed.
            var topReports = collectionReports.Distinct().
                                Take(100).OrderByDescending(x => x.PaymentDate).ToList();



            // This Where is deferred, so the ToList, Any and Select that follow each re-run it,
            // and List.Contains scans the reference list for every row. If 100 rows are kept and
            // 30 of their references were already pulled, 70 remain.
            var collectionReportDetails = topReports.Where(t => !transactionsPulledDetails.Contains(t.PaymentRefNumber)); //Get from the CollectionReport


            var collectionReportDetailsDto = new List<CollectionReportPulled>(collectionReportDetails.ToList().Count);
            // When every kept row was already pulled, the call succeeds with "Record found", a
            // null list and TotalAvailableRecord 0.
            if (collectionReportDetails.Any())
            {
                // The returned references are not written to TransactionsPulledDetails by this
                // method.
                collectionReportDetailsDto.AddRange(collectionReportDetails.Select(collectionReportDto => new CollectionReportPulled
                {
                    PayerName = collectionReportDto.PayerName,
                    PayerUtin = collectionReportDto.PayerUtin,
                    PaymentRefNumber = collectionReportDto.PaymentRefNumber,
                    AgencyCode = collectionReportDto.AgencyCode,
                    AgencyName = collectionReportDto.AgencyName,
                    RevenueCode = collectionReportDto.RevenueCode,
                    RevenueName = collectionReportDto.RevenueName,
                    Amount = collectionReportDto.Amount,
                    BankName = collectionReportDto.BankName,
                    ChannelOfPayment = collectionReportDto.ChannelCode,
                    PayerAddress = collectionReportDto.PayerAddress,
                    PaymentDate = collectionReportDto.PaymentDate,
                    BranchName = collectionReportDto.BranchName,
                    PostedBy = collectionReportDto.PostedBy
                }));
                // If 240 rows matched the SQL, TotalAvailableRecord is 240, while at most 100 rows
                // are pulled.
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = collectionReports.Count,
                    TotalPulledRecord = collectionReportDetailsDto.Count,
                    CollectionReportDetails = collectionReportDetailsDto
                };
                value.Succeeded = true;
                value.Message = "Record found";
                value.Data = payments;
                return value;
            }
            else
            {
                payments = new PaymentsPulledDto()
                {
                    TotalAvailableRecord = paymentTotalCount,
                    CollectionReportDetails = null
                };
                value.Succeeded = true;
                value.Message = "Record found";
                value.Data = payments;
                return value;
            }
        }
    }
}
