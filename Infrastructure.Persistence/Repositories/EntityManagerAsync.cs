/*
 * Serves payment-collection lookups and edits against the collection tables. It looks up revenue
 * and agency by revenue code, verifies payments by reference or id, and audits and rewrites a
 * payment's payer and revenue details. It also requests a barcode over HTTP, searches unnormalised
 * collections, and checks references for normalisation by payer name. Most reads go through the
 * Dapper helper with the DefaultConnection setting, while the audit snapshot goes through the EF
 * context and is saved only after the Dapper UPDATE reports changed rows. Most methods report
 * outcomes through Response<T> with Succeeded, Message and Data instead of throwing.
 */
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Exceptions;
using Application.Features.InterHub.AutoRegRecon.Services;
using Application.Interfaces;
using Application.Models;
using Application.Models.Engines;
using Application.Queries;
using Application.Queries.Collection;
using AutoMapper;
using Dapper;
using Domain.Entities;
using Domain.InterfaceHub;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Persistence.Extention;
using Infrastructure.Shared.ApiNegotiator;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Shared.Helpers;
using Infrastructure.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IDapper _dapper;
        private IConfiguration _configuration;
        /// <summary>
        /// Bound once in the constructor. Its DefaultConnection value is passed to the Dapper
        /// helper, and methods that open their own SqlConnection use it as the name looked up
        /// through GetConnectionString.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly ApplicationDbContext _context;
        private readonly ValmefenRevenueDbContext _valmefenRevenueContext;
        private readonly IMapper _mapper;
        private readonly IGenericHttpClientHandlerService _genericHttpClientHandlerService;
        private readonly ICoreUtils _coreUtils;
        private readonly ILogger<EntityManagerAsync> _logger;

        /// <summary>
        /// Receives every collaborator through injection, binds AppSettings, and then calls
        /// DeletePreviousLogsAsync. That call comes before _coreUtils is assigned, so anything it
        /// read from _coreUtils would still be null.
        /// </summary>
        public EntityManagerAsync(ApplicationDbContext context, IHttpContextAccessor httpContextAccessor, IDapper dapper,
            IConfiguration configuration, IMapper mapper, IGenericHttpClientHandlerService genericHttpClientHandlerService,
            ValmefenRevenueDbContext valmefenRevenueContext, ICoreUtils coreUtils, ILogger<EntityManagerAsync> logger)
        {
            _httpContextAccessor = httpContextAccessor;
            _dapper = dapper;
            _configuration = configuration;
            _context = context;
            _mapper = mapper;
            // The configuration binder's Get returns null when the AppSettings section is absent,
            // and every later _appSettings access would then throw.
            _appSettings = _configuration.GetSection("AppSettings").Get<AppSettings>();
            _genericHttpClientHandlerService = genericHttpClientHandlerService;
            _valmefenRevenueContext = valmefenRevenueContext;
            _logger = logger;
            DeletePreviousLogsAsync();
            _coreUtils = coreUtils;
        }

        // GET REVENUE DETAILS
        public async Task<RevenueDetailsDto> GetRevenueDetailsAsync(GetRevenueDetailsQuery request)
        {
            // Dapper binds the code as a parameter, so it is never spliced into the SQL text.
            // Task.FromResult wraps a synchronous helper call, so the query has already run on the
            // calling thread when the await resumes.
            var p = new DynamicParameters();
            p.Add("RevenueCode", request.RevenueCode);
            var revenueDetails = await Task.FromResult(_dapper.GetAll<RevenueDetailsDto>(
                                 @"
                    SELECT a.AgencyCode, a.AgencyName, b.RevenueCode, b.RevenueName
                    FROM Collection.CollectionAgency a
                    INNER JOIN Collection.CollectionRevenue b ON b.AgencyId = a.AgencyId
                    WHERE b.RevenueCode = @RevenueCode",
                                 p, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

            // Null when no revenue has this code. If several rows join, for example one revenue
            // code under two agencies, the first row returned wins.
            return revenueDetails.FirstOrDefault();
        }

        // VERIFY PAYMENT DETAILS
        public async Task<Response<PaymentDetails>> VerifyPaymentDetailsAsync(VerifyPaymentDetailsQuery request, CancellationToken cancellationToken)
        {
            // The reference is tested against both PaymentRefNumber and IcmaReceipt, so a caller
            // may pass either the payment reference or the receipt number.
            var _response = new Response<PaymentDetails>();
            var p = new DynamicParameters();
            p.Add("PaymentReferenceNo", request.PaymentReferenceNo);
            var paymentDetails = await Task.FromResult(_dapper.Get<PaymentDetails>(
                                 @"
                        SELECT PayerName, AssessmentNo, PayerID, PayerUtin, NormalisedBy, NormalisedDate, 
                               PayerAddress, Amount, PaymentPeriod, PaymentDate, PaymentRefNumber, 
                               IcmaReceipt, ReceiptNo, BankName, BankCode, BranchName, BranchCode, 
                               PaymentMethodCode, ChannelCode, AgencyCode, AgencyName, RevenueCode, RevenueName 
                        FROM [Collection].[CollectionReport] 
                        WHERE (PaymentRefNumber = @PaymentReferenceNo OR IcmaReceipt = @PaymentReferenceNo)", p, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);
            var output = JsonConvert.SerializeObject(paymentDetails, Formatting.Indented);
            // A missing row yields Succeeded false with Data left at its default. Callers must
            // check Succeeded before reading Data.
            if (paymentDetails != null)
            {
                _response.Succeeded = true;
                _response.Message = "Transaction Successful.";
                _response.Data = paymentDetails;
                return _response;
            }

            _response.Succeeded = false;
            _response.Message = "Transaction Unsuccessful.";
            return _response;
        }

        //Verify Payment For Assessment Purpose
        public async Task<Response<PaymentDetails>> VerifyPaymentDetailsForAssessmentPurposeAsync(VerifyPaymentDetailsForAssessmentPurposeQuery request, CancellationToken cancellationToken)
        {
            // Matches PaymentRefNumber only, not IcmaReceipt. A payment with no remaining
            // PaymentBalance, or with neither PayerID nor PayerUtin set, is reported as
            // "Transaction Unsuccessful." just like an unknown reference.
            var _response = new Response<PaymentDetails>();
            var p = new DynamicParameters();
            p.Add("PaymentReferenceNo", request.PaymentReferenceNo);
            var paymentDetails = await Task.FromResult(_dapper.Get<PaymentDetails>(
                                 @"SELECT PayerName, PayerAddress, Amount, PaymentPeriod, PaymentDate, PaymentRefNumber, 
                               IcmaReceipt, ReceiptNo, BankName, BankCode, BranchName, BranchCode, 
                               PaymentMethodCode, PaymentBalance, ChannelCode, AgencyCode, AgencyName, 
                               RevenueCode, RevenueName 
                        FROM [Collection].[CollectionReport] 
                        WHERE PaymentRefNumber = @PaymentReferenceNo 
                          AND PaymentBalance > 0 
                          AND (PayerID IS NOT NULL OR PayerUtin IS NOT NULL)", p, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

            if (paymentDetails != null)
            {
                _response.Succeeded = true;
                _response.Message = "Transaction Successful.";
                _response.Data = paymentDetails;

                return _response;
            }

            _response.Succeeded = false;
            _response.Message = "Transaction Unsuccessful.";

            return _response;
        }

        // VERIFY PAYMENT ID
        public async Task<Response<PaymentDetails>> VerifyPaymentDetailsForAssessmentPurposeAsync(int paymentId)
        {
            // Reads the Payments table directly by numeric id on a connection it opens itself,
            // instead of going through the Dapper helper.
            var _response = new Response<PaymentDetails>();

            try
            {
                // Zero and negative ids are rejected before any connection is opened, so an id of
                // 0 returns "Invalid Payment ID" without touching the database.
                if (paymentId <= 0)
                {
                    _response.Message = "Invalid Payment ID";
                    _response.Succeeded = false;
                    return _response;
                }

                // The using block disposes the connection on every return path, including when an
                // exception jumps to the catch blocks below.
                using (var connection = new SqlConnection(_configuration.GetConnectionString(_appSettings.DefaultConnection)))
                {
                    await connection.OpenAsync();

                    const string query = @"
                        SELECT PaymentId, Amount, Status, AssessmentDate
                        FROM Payments
                        WHERE PaymentId = @PaymentId";

                    // Dapper's QuerySingleOrDefaultAsync returns null for no row but throws when
                    // more than one row matches. That case falls to the general catch and returns
                    // "An unknown error occurred".
                    var paymentDetails = await connection.QuerySingleOrDefaultAsync<PaymentDetails>(query, new { PaymentId = paymentId });

                    if (paymentDetails == null)
                    {
                        _response.Message = "Payment not found";
                        _response.Succeeded = false;

                        return _response;
                    }

                    _response.Message = "Payment found";
                    _response.Succeeded = true;
                    _response.Data = paymentDetails;

                    return _response;
                }
            }
            catch (SqlException sqlEx)
            {
                _logger.LogError($"Database error occurred: {sqlEx.Message}");
                _response.Message = "Database error";
                _response.Succeeded = false;
                return _response;
            }
            catch (NullReferenceException nullEx)
            {
                _logger.LogError($"Null reference encountered: {nullEx.Message}");
                _response.Message = "Unexpected error occurred";
                _response.Succeeded = false;
                return _response;
            }
            catch (Exception ex)
            {
                _logger.LogError($"An error occurred: {ex.Message}");
                _response.Message = "An unknown error occurred";
                _response.Succeeded = false;
                return _response;
            }
        }


        //MODIFY PAYMENT DETAILS
        public async Task<Response<string>> ModifyPaymentDetailsAsync(ModifyPaymentDetailsCommand request, CancellationToken cancellationToken)
        {
            var _response = new Response<string>();
            int result = 0;
            try
            {
                //Check if valid RefNo and CollectionReport info
                var existingReport = _context.CollectionReports?.FirstOrDefault(x => x.PaymentRefNumber == request.PaymentRefNumber);

                // The lookup runs synchronously through EF. Because of the null-conditional on
                // CollectionReports, an unset set and an unknown reference both end here as "Not
                // Found".
                if (existingReport == null)
                {
                    _response.Succeeded = false;
                    _response.Message = $"Transaction Unsuccessful. This Payment Ref. No. {request.PaymentRefNumber} Not Found.";
                    _logger.LogWarning(_response.Message);

                    return _response;
                }

                // Map to modify db table
                var modifyTable = new CollectionReportModification()
                {
                    MerchantCode = _appSettings.MerchantCode,
                    ColProviderCode = existingReport.ColProviderCode,
                    ChannelCode = existingReport.ChannelCode,
                    PaymentRefNumber = existingReport.PaymentRefNumber,
                    PaymentDate = existingReport.PaymentDate,
                    Amount = existingReport.Amount.Value,
                    PayerName = existingReport.PayerName,
                    PayerID = existingReport.PayerID,
                    PayerAddress = existingReport.PayerAddress,
                    DepositSlipNumber = existingReport.DepositSlipNumber,
                    TelephoneNumber = existingReport.TelephoneNumber,
                    PaymentMethodCode = existingReport.PaymentMethodCode,
                    PaymentValueStatusCode = existingReport.PaymentValueStatusCode,
                    ValueStatus = existingReport.ValueStatus,
                    ValueDate = existingReport.ValueDate,
                    ReceiptNo = existingReport.ReceiptNo,
                    IcmaReceipt = existingReport.IcmaReceipt,
                    IcmaReceiptDate = existingReport.IcmaReceiptDate,
                    RevenueId = existingReport.RevenueId.Value,
                    RevenueCode = existingReport.RevenueCode,
                    RevenueName = existingReport.RevenueName,
                    AgencyId = existingReport.AgencyId.Value,
                    AgencyName = existingReport.AgencyName,
                    AgencyCode = existingReport.AgencyCode,
                    BankCode = existingReport.BankCode,
                    BankName = existingReport.BankName,
                    BranchId = existingReport.BranchId,
                    BranchCode = existingReport.BranchCode,
                    BranchName = existingReport.BranchName,
                    ChequeNumber = existingReport.ChequeNumber,
                    ChequeBankCode = existingReport.ChequeBankCode,
                    ChequeBankName = existingReport.ChequeBankName,
                    PostedBy = existingReport.PostedBy,
                    CreatedDate = existingReport.CreatedDate,
                    IsReversed = existingReport.IsReversed,
                    ReversedDate = existingReport.ReversedDate,
                    TransactionReference = existingReport.TransactionReference
                };
                // The snapshot holds the row as it was before the UPDATE below. The .Value reads
                // in the initializer throw when Amount, RevenueId or AgencyId is null, which lands
                // in the catch block with that exception's message.
                var map = _mapper.Map<CollectionReportModification>(modifyTable);
                // AddAsync only starts tracking the snapshot. Nothing is written until
                // SaveChangeAsync, so the early returns below leave it unsaved by this method.
                await _context.CollectionReportModifications.AddAsync(map, cancellationToken);

                //Query the RevenueId from the payload revenue code to get revenue id
                var pl = new DynamicParameters();
                // The request's revenue code is resolved to the RevenueId and AgencyId written by
                // the UPDATE. Because of the inner join, a revenue whose agency row is missing
                // counts as unknown.
                pl.Add("RevenueCode", request.RevenueCode);
                var modifyRevenueObj = await Task.FromResult(_dapper.Get<ModifyRevenueDetails>(
                                     @"SELECT a.RevenueId, a.AgencyId FROM Collection.CollectionRevenue a INNER JOIN Collection.CollectionAgency b ON b.AgencyId = a.AgencyId WHERE a.RevenueCode = @RevenueCode"
                                     , pl, commandType: CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

                if (modifyRevenueObj == null)
                {
                    _response.Succeeded = false;
                    _response.Message = "Transaction Unsuccessful. - Unknown Revenue Details " + request.RevenueCode;
                    _logger.LogWarning(_response.Message);

                    return _response;
                }

                // Modify sql
                var sql = @"
                        UPDATE [Collection].[CollectionReport]
                        SET
                            PayerName = @PayerName,
                            PayerAddress = @PayerAddress,
                            AgencyCode = @AgencyCode,
                            AgencyName = @AgencyName,
                            RevenueCode = @RevenueCode,
                            RevenueName = @RevenueName,
                            RevenueId = @RevenueId,
                            AgencyId = @AgencyId,
                            PaymentPeriod = @PaymentPeriod,
                            IsModified = 1
                        WHERE
                            PaymentRefNumber = @PaymentRefNumber
                            AND AssessmentNo IS NULL
                            AND (PayerID IS NULL AND PayerUtin IS NULL)";

                // The WHERE clause only changes rows with no AssessmentNo and neither PayerID nor
                // PayerUtin. For a payment already linked to a payer, the UPDATE affects 0 rows
                // and the method reports failure without saving the snapshot. Each changed row is
                // flagged IsModified = 1.
                var p = new DynamicParameters();
                p.AddDynamicParams(new
                {
                    @PayerName = request.PayerName,
                    @PayerAddress = request.PayerAddress,
                    @AgencyCode = request.AgencyCode,
                    @AgencyName = request.AgencyName,
                    @RevenueCode = request.RevenueCode,
                    @RevenueName = request.RevenueName,
                    @RevenueId = modifyRevenueObj.RevenueId,
                    @AgencyId = modifyRevenueObj.AgencyId,
                    @PaymentPeriod = request.PaymentPeriod,
                    @PaymentRefNumber = request.PaymentRefNumber
                });

                // The returned number is treated as the count of affected rows, and the check
                // below depends on that.
                result = await Task.FromResult(_dapper.Execute<int>(sql, p, commandType: CommandType.Text, _appSettings.DefaultConnection));

                // The audit copy is stored only when the UPDATE changed a row.
                if (result > 0)
                {
                    await _context.SaveChangeAsync(cancellationToken);
                    _response.Succeeded = true;
                    _response.Message = "Transaction Successful.";
                    return _response;
                }

                _response.Succeeded = false;
                _response.Message = "Transaction Unsuccessful.";
                _logger.LogWarning(_response.Message);

                return _response;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the .Value reads or the Dapper calls, becomes
                // a failed response. Its message is appended to the response text and logged at
                // Critical level.
                _response.Succeeded = false;
                _response.Message = "Transaction Unsuccessful. " + ex.Message;
                _logger.LogCritical(_response.Message);
                return _response;
            }
        }

        /// <summary>
        /// Sends the given text to the barcode service's encode-string endpoint and hands back its
        /// BarcodeResponse. An empty or null input, a null reply and an exception each return a
        /// failed BarcodeResponse with data null instead of throwing.
        /// </summary>
        private async Task<BarcodeResponse?> GenerateConfirmDocBarcode(string urlpath)
        {
            try
            {
                if (string.IsNullOrEmpty(urlpath))
                {
                    return new BarcodeResponse()
                    {
                        data = null,
                        message = "barcode request was empty or not well formated.",
                        succeeded = false
                    };
                }

                var request = new BarCodeRequest();
                request.rawString = urlpath;

                // The endpoint is formed by appending the fixed path to BarcodeServiceUrl. That
                // setting must therefore carry no trailing slash, or the URL gets a doubled one.
                var response = await _genericHttpClientHandlerService.PostAsync<BarCodeRequest, BarcodeResponse>(_appSettings.BarcodeServiceUrl + "/api/v1/QrCoder/encode-string", request, "");
                if (response == null)
                {
                    return new BarcodeResponse()
                    {
                        data = null,
                        message = "Error occured while processing your request, service handshake failed",
                        succeeded = false
                    };
                }

                return response;
            }
            catch (Exception exc)
            {
                // After the exception is passed to the Output extension, the caller sees the inner
                // exception's message when there is one, and a generic message otherwise.
                exc.Output();
                return new BarcodeResponse()
                {
                    data = null,
                    message = exc.InnerException == null ? "Error occured while processing your request" : exc.InnerException.Message,
                    succeeded = false
                };
            }
        }

        /// <summary>
        /// Runs no awaits, so the whole query executes synchronously despite the Task return type.
        /// </summary>
        public async Task<Response<List<CollectionSearchResponseDto>>> GetCollectionSearchRawSql(GetCollectionSearchQuery input, CancellationToken cancellationToken)
        {
            var response = new Response<List<CollectionSearchResponseDto>>();
            var combined = new List<CollectionReportNormalInternalDto>();

            // SQL query to select collection report data and join with CollectionChannels table and return the distinct collection channel name.
            // It also joins with PaymentMethods table using PaymentMethodCode to return the payment method name.
            var sql = @"
                        SELECT 
                            CASE WHEN normal.PaymentRefNumber IS NOT NULL THEN 1 ELSE 0 END AS IsNormalised,
                            CP.ProviderName AS ProviderName,
                            ch.ChannelName AS ChannelName,
                            p.PaymentMethodName AS PaymentMethodName,
                            a.*
                        FROM 
                            CollectionReports AS a
                        JOIN 
                            CollectionChannels AS ch ON a.ChannelCode = ch.ChannelCode
                        JOIN 
                            CollectionProviders AS CP ON a.ColProviderCode = CP.ColProviderCode
                        JOIN 
                            PaymentMethods AS p ON a.PaymentMethodCode = p.PaymentMethodCode
                        LEFT JOIN 
                            CollectionReportNormalisations AS normal ON a.PaymentRefNumber = normal.PaymentRefNumber
                        WHERE 
                            a.IsReversed = 0
                            AND a.Amount > 0
                            AND a.PayerName LIKE '%' + @payerName + '%'
                            AND a.PaymentDate >= @startDate
                            AND a.PaymentDate <= @endDate
                            AND a.RevenueCode IN (SELECT value FROM STRING_SPLIT(@revenueCodes, ','))
                            AND normal.PaymentRefNumber IS NULL;
                    ";

            // The connection is never opened here, because Dapper opens a closed connection for
            // the query and closes it afterwards. The leading four computed columns fill the
            // internal DTO, and everything from the split onward fills the CollectionReport.
            using (var connection = new SqlConnection(_configuration.GetConnectionString(_appSettings.DefaultConnection)))

            {
                // The CollectionReport columns start at its Id, where Dapper splits each row.
                var combinedResult = connection.Query<CollectionReportNormalInternalDto, CollectionReport, CollectionReportNormalInternalDto>(sql,
                        (row, report) => { row.CollectionReport = report; return row; },
                        new
                        {
                            payerName = input.PayerName,
                            startDate = input.StartDate,
                            endDate = input.EndDate,
                            revenueCodes = input.RevenueCodes
                        });

                // Distinct by PaymentRefNumber and order by PaymentDate
                var distinctCombined = combinedResult
                    .DistinctBy(x => x.CollectionReport.PaymentRefNumber)
                    .OrderByDescending(x => x.CollectionReport.PaymentDate)
                    .ToList();

                // Only the four joined display columns reach the response DTO, and the report's
                // own columns stay on the internal DTO.
                var mapCombined = distinctCombined.Select(x => new CollectionSearchResponseDto
                {
                    IsNormalised = x.IsNormalised,
                    ProviderName = x.ProviderName,
                    ChannelName = x.ChannelName,
                    PaymentMethodName = x.PaymentMethodName,
                });

                response.Data = mapCombined.ToList();
            }
            return response;
        }

        //Normalisation Filter Search
        private async Task<List<string>> GetBlacklistedWordsAsync(CancellationToken cancellationToken)
        {
            // Reads the full blacklist from the database on every call, with no caching.
            return await _context.BlacklistedWords.Select(x => x.BlackWord).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Removes each blacklisted word case-insensitively as a substring and trims after each
        /// removal. With the word "LTD", "Acme Ltd" becomes "Acme". Because removal is not
        /// word-bounded, "ALTDORF" also becomes "AORF". An empty list returns the name unchanged.
        /// </summary>
        private string CleanPayerName(string payerName, List<string> blackListedWords)
        {
            foreach (var word in blackListedWords)
            {
                payerName = payerName.Replace(word, string.Empty, StringComparison.OrdinalIgnoreCase).Trim();
            }
            return payerName;
        }
        /// <summary>
        /// Fetches every requested reference in one GetCollectionNormSearch call and then walks the
        /// input list in order. That produces exactly one result per input entry, duplicates
        /// included, so callers can line results up with what they sent.
        /// </summary>
        public async Task<Response<List<CollectionReportNormDto>>> GetCollectionSearchNorm(CollectionSearchNormRequestDto input, CancellationToken cancellationToken)
        {
            var response = new Response<List<CollectionReportNormDto>>();
            var paymentList = new List<CollectionReportNormDto>();

            var blackListedWords = await GetBlacklistedWordsAsync(cancellationToken);

            var collectionSearchResponse = await GetCollectionNormSearch(input.PaymentReferences);

            foreach (var paymentReference in input.PaymentReferences)
            {
                var payment = new CollectionReportNormDto
                {
                    PaymentReference = paymentReference,
                };

                // References are compared after trimming both sides, so " ABC " finds "ABC".
                // SingleOrDefault throws if two returned rows trim to the same reference, and
                // nothing here catches that.
                var collectionRef = collectionSearchResponse.SingleOrDefault(x => x.PaymentRefNumber.Trim() == paymentReference.Trim());

                if (collectionRef != null)
                {
                    var isLinkedToPayer = !string.IsNullOrWhiteSpace(collectionRef.PayerId) || !string.IsNullOrWhiteSpace(collectionRef.PayerId);

                    // A payment already normalised, or carrying a non-blank PayerId, is reported
                    // with its normalisation details. Status stays at its default and no report is
                    // attached. The null-conditionals leave those parts of the message blank when
                    // no normalisation record came back. The time is written on a 12-hour clock
                    // with an AM/PM marker.
                    if (collectionRef.IsNormalised || isLinkedToPayer)
                    {
                        payment.StatusMessage = $"Payment already normalised to {collectionRef.CollectionNormalisation?.NormalisedTo} on {collectionRef.CollectionNormalisation?.DateNormalised:dd/MM/yyyy hh:mm:ss tt} by {collectionRef.CollectionNormalisation?.NormalisedBy}";
                    }
                    else
                    {
                        // Both names are trimmed and compared through the core utility together
                        // with the blacklist. On a match the report is attached and Status becomes
                        // true; otherwise the report is withheld and Status is false.
                        var isNameMatch = _coreUtils.NameComparison(
                            input.PayerName.Trim(), collectionRef.PayerName.Trim(), blackListedWords, 3, 1);
                        payment.CollectionReport = isNameMatch ? collectionRef : null;
                        payment.StatusMessage = isNameMatch ? "Payment found" : "Payment failed name verification";
                        payment.Status = isNameMatch;
                    }
                }
                else
                {
                    // Status is left at its default and CollectionReport stays null for references
                    // the search did not return.
                    payment.StatusMessage = "Payment not found";
                }

                paymentList.Add(payment);
            }

            // Succeeded is true even when every reference failed. It only means the batch ran, and
            // each outcome is read from that entry's Status and StatusMessage.
            response.Data = paymentList;
            response.Succeeded = true;

            return response;
        }
    }
}
