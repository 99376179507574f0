/*
 * Runs scheduled jobs that move payment and roadworthiness data between the collections table and
 * several remote HTTP services, and each job returns a MessageClass holding a status and a
 * message. Five jobs only trigger a remote endpoint and turn its Response<string> into that
 * status. The three payment jobs read at most 100 unprocessed CollectionReports rows dated on or
 * after the configured PDMS start date and post each row as a NormalizedPaymentRequest. On success
 * they set a flag on the row through the shared ApplicationDbContext, so later runs skip it. The
 * repository jobs set isRepositoryUpdate and the platform-owner job sets IsPushedToPlatformOwner,
 * so one unclassified row can be sent by both kinds of job. Every job writes progress to the
 * static Serilog logger, which the constructor rebuilds before it purges old log rows through
 * Dapper.
 */
using Application;
using Application.Dtos;
using Application.Enums;
using Application.Response;
using Dapper;
using AutoMapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.ApiNegotiator;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyModel;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DateTimeOffset = System.DateTimeOffset;

namespace WebApi.Services
{
    public partial class ServiceScheduler
    {
        /// <summary>
        /// The jobs change flags on rows loaded from this context and then call its
        /// SaveChangeAsync, so the loaded rows and the save have to go through this same instance.
        /// </summary>
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Carries every outbound call. Each job treats a null result from it as a failure,
        /// separate from a response whose Succeeded is false.
        /// </summary>
        private readonly IGenericHttpClientHandlerService _genericHttpClientHandlerService;
        /// <summary>
        /// Bound once in the constructor. It supplies the base URLs, the unclassified revenue code,
        /// the PDMS start date and the log connection that every job reads.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly IConfiguration _configs;
        /// <summary>
        /// Used only to delete old log rows, against a connection named in the settings rather than
        /// through the EF context.
        /// </summary>
        private readonly IDapper _dapper;
        private readonly IMapper _mapper;

        /// <summary>
        /// The order matters here: _appSettings must be bound before DeletePreviousLogsAsync runs,
        /// because that call reads the log connection from it.
        /// </summary>
        public ServiceScheduler(ApplicationDbContext context, IGenericHttpClientHandlerService genericHttpClientHandlerService,
             IConfiguration configs, IDapper dapper, IMapper mapper)
        {
            _context = context;
            _dapper = dapper;
            _genericHttpClientHandlerService = genericHttpClientHandlerService;
            _configs = configs;
            // Get<AppSettings>() returns null when the "AppSettings" section is missing. Each
            // job's first settings read would then throw, and that job's catch block would turn it
            // into a Failure status.
            _appSettings = _configs.GetSection("AppSettings").Get<AppSettings>();
            _mapper = mapper;
            // The logger is set up from appsettings.json read straight from the working directory,
            // not from the injected configuration. Values that come only from other configuration
            // sources therefore never reach Serilog.
            IConfigurationBuilder builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var root = builder.Build();
            // Assigning Log.Logger replaces the process-wide static logger, so every new scheduler
            // instance rebuilds the logger that all jobs share.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(root).CreateLogger();
            // DeletePreviousLogsAsync contains no await, so the delete finishes before the
            // constructor returns. The status it returns is discarded, so a failed delete leaves
            // no trace here.
            DeletePreviousLogsAsync();
        }

        /// <summary>
        /// Triggers the remote roadworthiness push and maps the reply to a status. It posts to the
        /// bare base URL, while the backlog and single variants append a method constant to it.
        /// </summary>
        public async Task<MessageClass> PushAutoRegRoadWorthinessToVIS()
        {
            Log.Information($"Push Roadworthiness To Vehicle Inspection Service Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var isProcessSuccess = true;
            try
            {
                // The request carries nothing but TimeOut. The remote side chooses what to push,
                // and this job only reports how that went.
                var apiRequest = new PushRoadWorthinessTransactionToVisRequest()
                {
                    TimeOut = 300000
                };
                var apiResponse = await _genericHttpClientHandlerService.PostAsync<PushRoadWorthinessTransactionToVisRequest, Response<string>>(
                    _appSettings.VisServiceBaseUrl,
                    apiRequest,
                    ""
                    );
                // When the reply is null, interpolating it gives empty text, so the stored message
                // ends in "- " with no detail.
                if (apiResponse == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this error - {apiResponse}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else if (apiResponse != null && !apiResponse.Succeeded)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this message - {apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else
                {

                    // Success copies the remote message through as is. A null Message becomes an
                    // empty string in the interpolation.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"{apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = true;
                }
            }

            catch (Exception err)
            {
                // Any exception, including one from the HTTP call, becomes a Failure status
                // stamped with the UTC time and logged at Fatal level. The caller gets a normal
                // return instead of an exception.
                isProcessSuccess = false;
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            // Reached only on the three non-exception paths, with the status set by whichever
            // branch ran.
            return messageClass;
        }


        /// <summary>
        /// Same flow as the non-backlog push, but aimed at the backlog method, so the two can be
        /// scheduled separately.
        /// </summary>
        public async Task<MessageClass> PushAutoRegRoadWorthinessBackLogToVIS()
        {
            Log.Information($"Push Roadworthiness(Backlog) To Vehicle Inspection Service Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var isProcessSuccess = true;
            try
            {
                var apiRequest = new PushRoadWorthinessTransactionToVisRequest()
                {
                    TimeOut = 300000
                };
                // The URL is built by plain concatenation, so the separator between the base URL
                // and the method constant must come from one of those two values.
                var apiResponse = await _genericHttpClientHandlerService.PostAsync<PushRoadWorthinessTransactionToVisRequest, Response<string>>(
                    _appSettings.VisServiceBaseUrl + AppConstants.VisPushAutoRegRoadWorthinessBackLogMethod,
                    apiRequest,
                    ""
                    );
                // A null reply and an unsuccessful reply both give Failure. Only the message text
                // tells them apart.
                if (apiResponse == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this error - {apiResponse}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else if (apiResponse != null && !apiResponse.Succeeded)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this message - {apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else
                {

                    // The success message is whatever the remote service returned. No local count
                    // or detail is added.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"{apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = true;
                }
            }

            catch (Exception err)
            {
                // The exception text plus the UTC time is the only record of what went wrong,
                // logged at Fatal level.
                isProcessSuccess = false;
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            return messageClass;
        }

        /// <summary>
        /// Asks the remote service to push one transaction, identified by transactionRefNo, through
        /// a GET with a single parameter. The value is passed on without any null or empty check
        /// here.
        /// </summary>
        public async Task<MessageClass> PushSingleAutoRegRoadWorthinessToVIS(string transactionRefNo)
        {
            Log.Information($"Push Single Roadworthiness To Vehicle Inspection Service Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var isProcessSuccess = true;
            try
            {
                var apiResponse = await _genericHttpClientHandlerService.GetSingleParameterAsync<Response<string>>(
                    _appSettings.VisServiceBaseUrl + AppConstants.VisPushAutoRegSingleRoadWorthinessMethod,
                    transactionRefNo
                    );
                // A null reply is reported as Failure with an empty detail, the same as in the
                // batch pushes.
                if (apiResponse == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this error - {apiResponse}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else if (apiResponse != null && !apiResponse.Succeeded)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this message - {apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else
                {

                    // Success on the remote side is taken at face value. Nothing local is updated
                    // for the transaction.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"{apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = true;
                }
            }

            catch (Exception err)
            {
                // Failures are returned as a status rather than thrown, so a caller that retries
                // has to check StatusId.
                isProcessSuccess = false;
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            return messageClass;
        }




        /// <summary>
        /// Keeps letters, digits and whitespace. For example, "AB-12 c!" becomes "AB12 c".
        /// </summary>
        private static string RemoveNonLetterOrDigitCharacters(string text)
        {
            // char.IsLetterOrDigit accepts Unicode letters, so "é" is kept. An empty input gives
            // "", and a null input makes Where throw ArgumentNullException.
            return string.Join("", text.Where(ch => char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch)));
        }

        /// <summary>
        /// Triggers the remote service that copies auto-registration transactions into the road
        /// taxes table, and maps its reply to a status.
        /// </summary>
        public async Task<MessageClass> PushAutoRegTransactionsToRoadTaxesTbl()
        {
            Log.Information($"Push Auto Reg Transactions To Vehicle Inspection Service Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var isProcessSuccess = true;
            try
            {
                // Only a TimeOut is sent. Which transactions get copied is decided entirely by the
                // remote endpoint.
                var apiRequest = new PushAutoRegTransactionToRoadTaxesTblRequest()
                {
                    TimeOut = 300000
                };
                // Uses the auto-registration base URL plus the road-taxes method constant, not the
                // roadworthiness base URL.
                var apiResponse = await _genericHttpClientHandlerService.PostAsync<PushAutoRegTransactionToRoadTaxesTblRequest, Response<string>>(
                    _appSettings.AutoRegServiceBaseUrl + AppConstants.PushAutoRegTransactionToRoadTaxesTableMethod,
                    apiRequest,
                    ""
                    );
                // The three outcomes are a null reply, an unsuccessful reply and success. Only the
                // last one gives Success.
                if (apiResponse == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this error - {apiResponse}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else if (apiResponse != null && !apiResponse.Succeeded)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this message - {apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else
                {

                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"{apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = true;
                }
            }

            catch (Exception err)
            {
                // Exceptions are caught and returned as Failure with the UTC time, so the
                // scheduler loop continues.
                isProcessSuccess = false;
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            return messageClass;
        }

        /// <summary>
        /// Backlog variant of the road-taxes copy. Only the method constant and the log text differ
        /// from the regular job.
        /// </summary>
        public async Task<MessageClass> PushAutoRegTransactionsBackLogToRoadTaxesTbl()
        {
            Log.Information($"Push Auto Reg Transactions(Backlog) To Vehicle Inspection Service Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var isProcessSuccess = true;
            try
            {
                var apiRequest = new PushAutoRegTransactionToRoadTaxesTblRequest()
                {
                    TimeOut = 300000
                };
                // The backlog method constant is appended to the same auto-registration base URL.
                var apiResponse = await _genericHttpClientHandlerService.PostAsync<PushAutoRegTransactionToRoadTaxesTblRequest, Response<string>>(
                    _appSettings.AutoRegServiceBaseUrl + AppConstants.PushAutoRegTransactionToRoadTaxesTableBackLogMethod,
                    apiRequest,
                    ""
                    );
                if (apiResponse == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this error - {apiResponse}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else if (apiResponse != null && !apiResponse.Succeeded)
                {
                    // The remote message is kept in the status, so the caller sees the service's
                    // own reason for refusing.
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = $"Service Return this message - {apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = false;

                }
                else
                {

                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"{apiResponse.Message}";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                    isProcessSuccess = true;
                }
            }

            catch (Exception err)
            {
                // As in the other triggers, the exception is logged at Fatal level and returned
                // rather than rethrown.
                isProcessSuccess = false;
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            return messageClass;
        }


        /// <summary>
        /// Sends unclassified-revenue payments that have an assessment number to the repository's
        /// normalization endpoint one by one, and flags each row the repository accepts. The
        /// returned status reflects only the last row handled.
        /// </summary>
        public async Task<MessageClass> PushUnSpecifyAgencyPaymentDetailsToRepository()
        {
            Log.Information($"Push UnSpecify Agency Payment Details To Assessment Repository Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var errorMessage = string.Empty;
            // Replaced by every post in the loop. The initial empty instance is never read.
            Response<NormalizedPaymentResponse> updateInAssessmentRepoResponse = new Response<NormalizedPaymentResponse>();
            // This parse runs before the try block, so a PDMSStartDate that cannot be parsed
            // throws out of the method instead of becoming a Failure status.
            DateTime dateTime = Convert.ToDateTime(_appSettings.PDMSStartDate);
            // Formatting to "yyyy MM dd" and parsing back keeps only the date. A setting of 15
            // March 2021 14:30 becomes midnight on 15 March 2021, so payments from earlier that
            // day are included.
            var pdmsStartDate = Convert.ToDateTime(dateTime.ToString("yyyy MM dd", DateTimeFormatInfo.InvariantInfo));
            try
            {

                // Only rows with isRepositoryUpdate false or null and an assessment number are
                // picked, so a row stays eligible until a later step marks it. Each run takes at
                // most the 100 newest by PaymentDate, and older rows wait for later runs.
                var paymentRecordsForUnspecifyAgency = await _context.CollectionReports.Where(x => (x.isRepositoryUpdate == false || x.isRepositoryUpdate == null)
                && x.RevenueCode == _appSettings.UnclassifiedRevenueCode
                && x.AssessmentNo != null && x.AssessmentNo.Trim() != ""
                && x.PaymentDate >= pdmsStartDate
                ).Distinct()
                   .OrderByDescending(x => x.PaymentDate)
                   .Take(100)
                   .ToListAsync().ConfigureAwait(false);
                // An empty batch is still a Success, carrying a "No Record Found" message.
                if (paymentRecordsForUnspecifyAgency.Any())
                {
                    // This in-memory filter drops any row whose assessment number is null, empty
                    // or whitespace. If it drops every row, the job reports Success with a "No
                    // Valid Assessment No." message.
                    var PaymentRecordWithAssessmentNo = paymentRecordsForUnspecifyAgency.Where(x => !string.IsNullOrEmpty(x.AssessmentNo) && !string.IsNullOrWhiteSpace(x.AssessmentNo))
                        .OrderByDescending(x => x.PaymentDate);

                    if (PaymentRecordWithAssessmentNo.Any())
                    {

                        // Each row is posted and awaited in turn, so a batch makes up to 100
                        // sequential calls. messageClass is overwritten on every pass.
                        foreach (var item in PaymentRecordWithAssessmentNo)
                        {

                            // Assessment Repository Normalization End-Point ...
                            var apiRequestUpdateInAssessmenctRepo = new NormalizedPaymentRequest()
                            {
                                InvoiceNo = item.AssessmentNo,
                                AmountPaid = item.Amount,
                                RevenueCode = item.RevenueCode,
                                PaymentRefNumber = item.PaymentRefNumber,
                                PayerUtin = item.PayerUtin,
                                PaymentProvider = item.ColProviderCode,
                                PaymentChannel = item.ChannelCode
                            };

                            // This endpoint answers with a NormalizedPaymentResponse, which is
                            // handed on to the flagging step together with the row.
                            updateInAssessmentRepoResponse = await _genericHttpClientHandlerService.PostAsync<NormalizedPaymentRequest, Response<NormalizedPaymentResponse>>(
                                _appSettings.AssessmentRepositoryServiceBaseUrl + AppConstants.UnSpecifyAgencyPaymentAssNormalizationMethod,
                                apiRequestUpdateInAssessmenctRepo,
                                "");
                            // On a null or unsuccessful reply the row keeps its flag unset, so it
                            // is picked again on the next run.
                            if (updateInAssessmentRepoResponse == null)
                            {
                                messageClass.StatusId = ResponseMessage.Failure;
                                messageClass.StatusMessage = $"Service Return this error - {updateInAssessmentRepoResponse}";
                                Log.Information(JsonConvert.SerializeObject(messageClass));

                            }
                            else if (updateInAssessmentRepoResponse != null && !updateInAssessmentRepoResponse.Succeeded)
                            {
                                messageClass.StatusId = ResponseMessage.Failure;
                                messageClass.StatusMessage = $"Service Return this message - {updateInAssessmentRepoResponse.Message}";
                                Log.Information(JsonConvert.SerializeObject(messageClass));

                            }
                            else
                            {
                                messageClass.StatusId = ResponseMessage.Success;
                                messageClass.StatusMessage = updateInAssessmentRepoResponse.Message;
                                Log.Information(JsonConvert.SerializeObject(messageClass));

                                // The flag is saved for each row right after its own success. If a
                                // later row throws, the rows already flagged stay flagged.
                                var InsertPaymentRecords = await InsertMultipleIntoCollectionsTable(item, updateInAssessmentRepoResponse.Data);
                                Log.Information(JsonConvert.SerializeObject(InsertPaymentRecords));

                            }

                        }


                    }
                    else
                    {
                        // Rows were found but none passed the in-memory assessment check. Nothing
                        // was posted and no flag changed.
                        messageClass.StatusId = ResponseMessage.Success;
                        messageClass.StatusMessage = $"No Valid Assessment No. Found in the Available Record To Process UnSpecify Agency Payment In Assessment Repository Database - {DateTime.Now} ";
                        Log.Information(JsonConvert.SerializeObject(messageClass));
                    }



                }
                else
                {
                    // The query matched nothing, so the job ends here without any HTTP call.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"No Record Found To Process UnSpecify Agency Payment In Assessment Repository Database. - {DateTime.Now} ";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                }


            }
            catch (Exception err)
            {
                // An exception on one row abandons the rest of the batch. Those rows stay
                // unflagged and return on a later run.
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            // The status here is whatever the last branch or the last processed row set.
            return messageClass;
        }

        /// <summary>
        /// Sends classified, non-road-tax payments that have an assessment number to the
        /// repository's invoice-payment endpoint. It then marks a matching unflagged row as
        /// updated, and each success is logged separately.
        /// </summary>
        public async Task<MessageClass> PushPaymentDetailsToRepository()
        {
            Log.Information($"Push Payment(s) With Payment/Invoice/Assessment Code/Ref. Details To Assessment Repository Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            var errorMessage = string.Empty;
            // Overwritten by every post. The initial instance is never read.
            Response<string> updateInAssessmentRepoResponse = new Response<string>();
            DateTime dateTime = Convert.ToDateTime(_appSettings.PDMSStartDate);
            // The parse runs before the try block, as in the unclassified job, so a bad start date
            // throws to the caller.
            var pdmsStartDate = Convert.ToDateTime(dateTime.ToString("yyyy MM dd", DateTimeFormatInfo.InvariantInfo));
            try
            {

                // The road-tax codes are loaded first as a list so that the next query can exclude
                // them with Contains.
                var roadTaxesRevenue = await _context.RoadTaxesRevenues
                     .Distinct()
                     .OrderByDescending(x => x.RevenueCode)
                     .Select(y => y.RevenueCode)
                     .ToListAsync().ConfigureAwait(false);

                // This mirrors the unclassified query with the opposite revenue-code test, so a
                // row is picked by one job or the other, never both. Road-tax codes, zero amounts
                // and blank assessment numbers are left out here, so the 100 rows taken are rows
                // this job sends.
                var paymentRecordsWithAssessmentNo = await _context.CollectionReports.Where(x => (x.isRepositoryUpdate == false || x.isRepositoryUpdate == null)
                && x.RevenueCode != _appSettings.UnclassifiedRevenueCode
                && !roadTaxesRevenue.Contains(x.RevenueCode)
                && x.Amount != 0
                && x.AssessmentNo != null && x.AssessmentNo.Trim() != ""
                && x.PaymentDate >= pdmsStartDate
                ).Distinct()
                   .OrderByDescending(x => x.PaymentDate)
                   .Take(100)
                   .ToListAsync().ConfigureAwait(false);
                // No matching row means Success with a "No Record Found" message and no HTTP
                // calls.
                if (paymentRecordsWithAssessmentNo.Any())
                {
                    // Repeats the blank-assessment check in memory. Whitespace that the query's
                    // Trim does not remove is caught here.
                    var PaymentRecordWithAssessmentNo = paymentRecordsWithAssessmentNo.Where(x => !string.IsNullOrEmpty(x.AssessmentNo) && !string.IsNullOrWhiteSpace(x.AssessmentNo))
                        .OrderByDescending(x => x.PaymentDate);

                    if (PaymentRecordWithAssessmentNo.Any())
                    {

                        // Exclude payments with road taxes revenue codes....
                        var anotherPayments = new List<CollectionReport>();
                        // This repeats the query's road-tax exclusion. With an empty code list,
                        // every remaining row is kept.
                        if (roadTaxesRevenue.Count > 0)
                        {
                            anotherPayments = PaymentRecordWithAssessmentNo.Where(t => !roadTaxesRevenue.Contains(t.RevenueCode)).ToList();
                        }
                        else
                        {
                            anotherPayments = PaymentRecordWithAssessmentNo.ToList();
                        }
                        // Rows are handled one at a time, and each outcome overwrites messageClass
                        // and is logged on its own.
                        foreach (var item in anotherPayments)
                        {
                            // A zero amount skips the row silently, with no status change and no
                            // flag, so such a row would return on the next run.
                            if (item.Amount != default(decimal))
                            {
                                // Assessment Repository Normalization End-Point ...
                                var apiRequestUpdateInAssessmenctRepo = new NormalizedPaymentRequest()
                                {
                                    InvoiceNo = item.AssessmentNo,
                                    AmountPaid = item.Amount,
                                    RevenueCode = item.RevenueCode,
                                    PaymentRefNumber = item.PaymentRefNumber,
                                    PayerUtin = item.PayerUtin,
                                    PaymentProvider = item.ColProviderCode,
                                    PaymentChannel = item.ChannelCode

                                };

                                // Unlike the unclassified job, this endpoint returns
                                // Response<string>, and no response data is used afterwards.
                                updateInAssessmentRepoResponse = await _genericHttpClientHandlerService.PostAsync<NormalizedPaymentRequest, Response<string>>(
                                    _appSettings.AssessmentRepositoryServiceBaseUrl + AppConstants.ProcessInvoicePaymentInAssessmentRepoMethod,
                                    apiRequestUpdateInAssessmenctRepo,
                                    "");
                                // A failed post leaves the row unflagged, so it is retried on the
                                // next run.
                                if (updateInAssessmentRepoResponse == null)
                                {
                                    messageClass.StatusId = ResponseMessage.Failure;
                                    messageClass.StatusMessage = $"Service Return this error - {updateInAssessmentRepoResponse}";
                                    Log.Information(JsonConvert.SerializeObject(messageClass));

                                }
                                else if (updateInAssessmentRepoResponse != null && !updateInAssessmentRepoResponse.Succeeded)
                                {
                                    messageClass.StatusId = ResponseMessage.Failure;
                                    messageClass.StatusMessage = $"Service Return this message - {updateInAssessmentRepoResponse.Message}";
                                    Log.Information(JsonConvert.SerializeObject(messageClass));

                                }
                                else
                                {
                                    messageClass.StatusId = ResponseMessage.Success;
                                    messageClass.StatusMessage = updateInAssessmentRepoResponse.Message;
                                    Log.Information(JsonConvert.SerializeObject(messageClass));

                                    // Finds the row to flag by PaymentRefNumber, under the same
                                    // unflagged, non-unclassified filter, instead of using the
                                    // loaded item. DefaultIfEmpty followed by FirstOrDefaultAsync
                                    // gives null when nothing matches, and only the first match is
                                    // flagged when several rows share a reference.
                                    var searchPaymentRecords = await _context.CollectionReports
                                    .Where(x => (x.isRepositoryUpdate == false || x.isRepositoryUpdate == null)
                                    && x.RevenueCode != _appSettings.UnclassifiedRevenueCode
                                    && x.PaymentRefNumber == item.PaymentRefNumber)
                                 .DefaultIfEmpty().FirstOrDefaultAsync();
                                    // A null result means the reference was already flagged or no
                                    // longer matches, and that is reported as Failure.
                                    if (searchPaymentRecords != null)
                                    {
                                        searchPaymentRecords.isRepositoryUpdate = true;
                                        // Saves after each row, so earlier rows keep their flags
                                        // even if a later one throws.
                                        var saveChanges = await _context.SaveChangeAsync();
                                        // A zero count from the save is reported as Failure for
                                        // this reference.
                                        if (saveChanges > 0)
                                        {
                                            messageClass.StatusId = ResponseMessage.Success;
                                            messageClass.StatusMessage = $"Record updated in collections table successfully For Payment Code { searchPaymentRecords.AssessmentNo } for Payment Ref. No - { searchPaymentRecords.PaymentRefNumber}";
                                            Log.Information(JsonConvert.SerializeObject(messageClass));
                                        }
                                        else
                                        {
                                            messageClass.StatusId = ResponseMessage.Failure;
                                            messageClass.StatusMessage = $"Unable to updated record in collections table successfully For Payment Code { item.AssessmentNo } for Payment Ref. No - { item.PaymentRefNumber}";
                                            Log.Information(JsonConvert.SerializeObject(messageClass));
                                        }

                                    }
                                    else
                                    {
                                        // The remote repository has already accepted the payment
                                        // at this point, even though no local row was flagged.
                                        messageClass.StatusId = ResponseMessage.Failure;
                                        messageClass.StatusMessage = $"Payment Ref. No Not Found { item.PaymentRefNumber } Unable to updated record in collections table successfully For Payment Code { item.AssessmentNo}";
                                        Log.Information(JsonConvert.SerializeObject(messageClass));

                                    }

                                }

                            }
                        }




                    }
                    else
                    {
                        // Rows matched the query but none had a usable assessment number, and this
                        // is reported as Success.
                        messageClass.StatusId = ResponseMessage.Success;
                        messageClass.StatusMessage = $"No Valid Assessment No. Found in the Available Record To Process Specify Agency Payment In Assessment Repository Database - {DateTime.Now} ";
                        Log.Information(JsonConvert.SerializeObject(messageClass));
                    }



                }
                else
                {
                    // No unflagged classified payment was found, so no call was made.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"No Record Found To Process Specify Agency Payment In Assessment Repository Database. - {DateTime.Now} ";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                }


            }
            catch (Exception err)
            {
                // The exception ends the loop. Rows processed earlier keep any flag already saved.
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = $"{errors} as at {DateTime.UtcNow}";
                Log.Fatal(JsonConvert.SerializeObject(messageClass));
                return messageClass;
            }

            return messageClass;
        }



        /// <summary>
        /// Sends unclassified payments that have not yet gone to their platform owner to the
        /// service picked by the row's PlatformCode, and sets IsPushedToPlatformOwner on success.
        /// The returned status reflects the last row.
        /// </summary>
        public async Task<MessageClass> PushPaymentDetailsToPlatformOwner()
        {
            Log.Information($"Push Payment(s) With Payment/Invoice/Assessment Code/Ref. Details To Platform Owner Job Started successfully As At  - {DateTime.UtcNow}");
            MessageClass messageClass = new MessageClass();
            Response<string> updateInPlatformOwner = new Response<string>();
            try
            {

                // Here the start-date parse is inside the try block, so a bad setting comes back
                // as a Failure status instead of an exception.
                DateTime dateTime = Convert.ToDateTime(_appSettings.PDMSStartDate);
                var pdmsStartDate = Convert.ToDateTime(dateTime.ToString("yyyy MM dd", DateTimeFormatInfo.InvariantInfo));
                // This query filters on isRepositoryUpdate but never sets it, and it only checks
                // AssessmentNo for null. A blank assessment number is therefore sent as an empty
                // InvoiceNo.
                var paymentRecordsForPlatformOwner = await _context.CollectionReports.Where(x => (x.isRepositoryUpdate == false || x.isRepositoryUpdate == null)
                && x.RevenueCode == _appSettings.UnclassifiedRevenueCode
                && !x.IsPushedToPlatformOwner
                && x.AssessmentNo != null
                && x.PaymentDate >= pdmsStartDate
                ).Distinct()
                  .OrderByDescending(x => x.PaymentDate)
                  .Take(100)
                  .ToListAsync().ConfigureAwait(false);
                // An empty batch gives Success, with a "No Valid Payment Ref. No." message.
                if (paymentRecordsForPlatformOwner.Any())
                {
                    foreach (var item in paymentRecordsForPlatformOwner)
                    {

                        // Payer Platform Owner Normalization End-Point ...
                        var apiRequestPushPaymentDetailsToPlatformOwner = new NormalizedPaymentRequest()
                        {
                            InvoiceNo = item.AssessmentNo,
                            AmountPaid = item.Amount,
                            RevenueCode = item.RevenueCode,
                            PaymentRefNumber = item.PaymentRefNumber,
                            PayerUtin = item.PayerUtin,
                            PaymentProvider = item.ColProviderCode,
                            PaymentChannel = item.ChannelCode

                        };
                        // Enum.TryParse is case-sensitive here, accepts numeric text and fails on
                        // null. "2" parses to the value 2 even if no member has it, and that value
                        // lands in the default branch.
                        Platform platform;
                        if (Enum.TryParse(item.PlatformCode, out platform))
                        {
                            switch (platform)
                            {
                                // For the two platforms with an empty case, nothing is sent, no
                                // flag is set and messageClass keeps its previous value. Those
                                // rows return on every run.
                                case Platform.SSTOOL:
                                    break;
                                case Platform.SOLAR:
                                    break;

                                case Platform.PAYVALUE:
                                    // Only this platform case makes a call, to its own base URL
                                    // with the normalization method constant.
                                    updateInPlatformOwner = await _genericHttpClientHandlerService.PostAsync<NormalizedPaymentRequest, Response<string>>(
                                        _appSettings.PayValueServiceBaseUrl + AppConstants.ProcessPaymentAssessmentNormalizationMethod,
                                        apiRequestPushPaymentDetailsToPlatformOwner,
                                        "");
                                    // A failed call leaves IsPushedToPlatformOwner false, so the
                                    // row is retried on the next run.
                                    if (updateInPlatformOwner == null)
                                    {
                                        messageClass.StatusId = ResponseMessage.Failure;
                                        messageClass.StatusMessage = $"Service return this error - {updateInPlatformOwner}";
                                        Log.Information(JsonConvert.SerializeObject(messageClass));
                                    }
                                    else if (updateInPlatformOwner != null && !updateInPlatformOwner.Succeeded)
                                    {
                                        messageClass.StatusId = ResponseMessage.Failure;
                                        messageClass.StatusMessage = $"Service return this message - {updateInPlatformOwner.Message}";
                                        Log.Information(JsonConvert.SerializeObject(messageClass));
                                    }
                                    else
                                    {

                                        // The outcome of the flag update becomes the job status
                                        // for this row. It is not logged here.
                                        var updatePushedToPlatFormOwner = await UpdatePushedToPlatFormOwner(item.PaymentRefNumber);
                                        messageClass.StatusId = updatePushedToPlatFormOwner.StatusId;
                                        messageClass.StatusMessage = updatePushedToPlatFormOwner.StatusMessage;

                                    }
                                    break;

                                // A parsed value that matches no case gives Failure with that
                                // value in the message. The row stays unflagged.
                                default:
                                    messageClass.StatusMessage = $"Unknown platform code - {platform}";
                                    messageClass.StatusId = ResponseMessage.Failure;
                                    break;
                            }
                        }
                        else
                        {
                            // The raw code is put in the message. A null PlatformCode shows as
                            // empty text.
                            messageClass.StatusMessage = $"Invalid platform code - {item.PlatformCode}";
                            messageClass.StatusId = ResponseMessage.Failure;
                        }

                    }


                }
                else
                {
                    // No eligible unclassified row was found, so no platform was contacted.
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = $"No Valid Payment Ref. No. Found in the Available Record To Process Payment In Collection Database - {DateTime.Now} ";
                    Log.Information(JsonConvert.SerializeObject(messageClass));
                }


            }
            catch (Exception err)
            {

                // Unlike the other jobs, this catch neither logs nor adds a timestamp. The
                // exception text alone becomes the message.
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = errors;

            }

            // Both the normal and the exception paths return here, carrying the status of the last
            // row handled or of the error.
            return messageClass;
        }

        /// <summary>
        /// Sets IsPushedToPlatformOwner on the first row with the given reference. This lookup
        /// ignores the revenue code and the flags, so with duplicate references it may mark a
        /// different row from the one that was sent.
        /// </summary>
        private async Task<MessageClass> UpdatePushedToPlatFormOwner(string paymentRefNumber)
        {
            MessageClass messageClass = new MessageClass();
            try
            {
                var searchPaymentRecordsForUpdate = await _context.CollectionReports
                    .Where(x => x.PaymentRefNumber == paymentRefNumber).FirstOrDefaultAsync().ConfigureAwait(false);
                // A missing row is reported as Failure and nothing is saved.
                if (searchPaymentRecordsForUpdate == null)
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = "Payment Reference No. Not Found For :- " + paymentRefNumber;
                    return messageClass;
                }

                // The flag is set on a row tracked by the shared context, so the next save writes
                // it.
                searchPaymentRecordsForUpdate.IsPushedToPlatformOwner = true;
                int saveChanges = await _context.SaveChangeAsync();
                // Zero written rows counts as Failure, even when the change was applied.
                if (saveChanges > 0)
                {
                    messageClass.StatusId = ResponseMessage.Success;
                    messageClass.StatusMessage = "Record updated successfully in collection database For :- " + paymentRefNumber;
                }
                else
                {
                    messageClass.StatusId = ResponseMessage.Failure;
                    messageClass.StatusMessage = "Unable to update record in collections table successfully For :- " + paymentRefNumber;
                }
            }
            catch (Exception err)
            {
                // Any error from the lookup or the save comes back as a Failure status and is
                // never rethrown.
                var errors = err.Output();
                messageClass.StatusId = ResponseMessage.Failure;
                messageClass.StatusMessage = errors;
                return messageClass;
            }

            return messageClass;
        }

        /// <summary>
        /// Records in the collections table that the repository has normalized the payment, which
        /// takes it out of future batches.
        /// </summary>
        private async Task<MessageClass> InsertMultipleIntoCollectionsTable(CollectionReport paymentRecord, NormalizedPaymentResponse normalizedPayment)
        {
            // The row has to be tracked by _context for this flag to be saved. Rows loaded by the
            // jobs' queries are tracked under EF Core's default behaviour.
            paymentRecord.isRepositoryUpdate = true;
            var saveChanges = await _context.SaveChangeAsync();
            // A save count of 1 gives Success with "Record updated in collections table
            // successfully for Payment Ref. No - " followed by the reference. A count of 0 gives
            // Failure with the "Unable to update" text.
            return new MessageClass
            {
                StatusId = saveChanges > 0 ? ResponseMessage.Success : ResponseMessage.Failure,
                StatusMessage = (saveChanges > 0 ? "Record updated in collections table successfully" : "Unable to update record in collections table") + $" for Payment Ref. No - {paymentRecord.PaymentRefNumber}"
            };
        }

        /// <summary>
        /// Deletes the service's log entries older than 25 days, as the entity manager does.
        /// </summary>
        private async Task<MessageClass> DeletePreviousLogsAsync()
        {
            var parameters = new DynamicParameters();
            // The cutoff is sent as text. "hh" with "tt" gives 12-hour time with AM or PM, so for
            // a run on 30 March 2024 at 14:05:09 the value is "2024 Mar 05 02:05:09 PM". How it
            // compares depends on the column's type.
            parameters.Add("TimeStamp", DateTime.Now.AddDays(-25).ToString("yyyy MMM dd hh:mm:ss tt", CultureInfo.InvariantCulture));
            try
            {
                // The count of deleted rows returned by Execute is ignored. Only whether the call
                // threw decides the status.
                _dapper.Execute<int>("DELETE FROM Logs.PaymentCollectionsService WHERE TimeStamp <= @TimeStamp", parameters, CommandType.Text, _appSettings.DMPSLOGEVENTSConnection);
                return new MessageClass { StatusId = ResponseMessage.Success, StatusMessage = "Record deleted successfully" };
            }
            catch (Exception e)
            {
                // The exception becomes a Failure status. Because the constructor discards the
                // result, this failure is not seen anywhere.
                return new MessageClass { StatusId = ResponseMessage.Failure, StatusMessage = e.Output() };
            }
        }
    }
}
