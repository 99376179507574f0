/*
 * Checks the scheduled push jobs of ServiceScheduler against the outside services that TestHost
 * runs, whether a job is called directly, started through Hangfire or started through the /jobs
 * route. Road and Payment build road-tax and collection rows, and RoadRow and PaymentRow reread
 * them untracked after a job. Received asks the outside service, through /test/state, which
 * references each of its endpoints was given. A job's outcome is a MessageClass whose StatusId the
 * tests expect as 1 or -1. RunInHangfire reads that outcome back from the stored job state. Tests
 * check both the outcome and which rows were marked sent or updated.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Application;
using Domain.Entities;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebApi.Services;

namespace Backend.Tests
{
    public class SchedulerJobTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Each record is created daysAgo days back with revenue RW001 unless another code is
        /// given. IssueDate is stored as a yyyy-MM-dd string, and the vehicle number is "V-" plus
        /// the reference, which the VIS failure message quotes.
        /// </summary>
        private static RoadTaxesRecord Road(string reference, int daysAgo = 0, string revenueCode = "RW001") => new RoadTaxesRecord { TransactionRefNo = reference, PaymentRefNumber = "P-" + reference, VehicleNo = "V-" + reference, RevenueCode = revenueCode, Amount = 5000, DateCreated = DateTime.Now.AddDays(-daysAgo), IssueDate = DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"), ExpiryDate = "2030-01-01" };

        /// <summary>
        /// Only PaymentDate moves back by minutesAgo; CreatedDate is always now.
        /// </summary>
        private static CollectionReport Payment(string reference, string revenueCode, string assessmentNo, int minutesAgo, decimal amount = 1000, string platform = null) => new CollectionReport { PaymentRefNumber = reference, RevenueCode = revenueCode, AssessmentNo = assessmentNo, Amount = amount, PlatformCode = platform, PaymentDate = DateTime.Now.AddMinutes(-minutesAgo), CreatedDate = DateTime.Now };

        /// <summary>
        /// The host scope's provider, used to resolve Hangfire storage, the recurring job manager
        /// and configuration.
        /// </summary>
        private IServiceProvider Services => _host.Scope.ServiceProvider;

        private RoadTaxesRecord RoadRow(string reference) => _host.Db.RoadTaxesRecords.AsNoTracking().Single(r => r.TransactionRefNo == reference);

        private CollectionReport PaymentRow(string reference) => _host.Db.CollectionReports.AsNoTracking().Single(p => p.PaymentRefNumber == reference);

        /// <summary>
        /// Parses the outside services' /test/state JSON and returns the string list under the
        /// given service name, such as VisPosted or PayValue.
        /// </summary>
        private async Task<string[]> Received(string service)
        {
            var state = JsonDocument.Parse(await _host.Outside.GetStringAsync("/test/state")).RootElement;
            return state.GetProperty(service).EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        private static void AssertSent(RoadTaxesRecord record, string message)
        {
            Assert.True(record.IsSentToVIS);
            Assert.NotNull(record.SentToVISOn);
            Assert.Equal(message, record.VISResponseMsg);
        }

        /// <summary>
        /// Waits (at most a minute) until Hangfire has run the job, and returns the job's MessageClass.
        /// </summary>
        private async Task<MessageClass> RunInHangfire(Func<IServiceProvider, string> start)
        {
            // The start delegate enqueues or triggers the job and returns the id of the job to
            // watch.
            var jobId = start(Services);
            using var connection = Services.GetRequiredService<JobStorage>().GetConnection();
            // Polls every 100 ms. A job that fails or never finishes ends in the TimeoutException
            // below, which carries the last state name and reason.
            for (var deadline = DateTime.UtcNow.AddMinutes(1); DateTime.UtcNow < deadline; await Task.Delay(100))
            {
                var state = connection.GetStateData(jobId);
                if (state?.Name == "Succeeded")
                {
                    // In the Succeeded state Hangfire keeps the job's return value as JSON under
                    // Result, which is deserialised back into a MessageClass.
                    return JsonSerializer.Deserialize<MessageClass>(state.Data["Result"]);
                }
            }
            throw new TimeoutException($"Hangfire job {jobId} did not succeed: {connection.GetStateData(jobId)?.Name} {connection.GetStateData(jobId)?.Reason}");
        }

        /// <summary>
        /// Starts a job that takes a reference as the program does (POST /jobs/{job}/{reference})
        /// and waits for its MessageClass.
        /// </summary>
        private async Task<MessageClass> RunThroughRoute(string job, string reference)
        {
            // The reference is URI-escaped so that a blank or padded value such as " S1 " reaches
            // the route intact.
            var reply = await _host.Client.PostAsync($"/jobs/{job}/{Uri.EscapeDataString(reference)}", null);
            reply.EnsureSuccessStatusCode();
            // The route replies with the Hangfire job id as a JSON string.
            var jobId = await reply.Content.ReadFromJsonAsync<string>();
            return await RunInHangfire(_ => jobId);
        }

        [Theory]
        [InlineData(nameof(ServiceScheduler.PushAutoRegRoadWorthinessToVIS), "Push of AutoReg road worthiness transactions to VIS done (run 1")]
        [InlineData(nameof(ServiceScheduler.PushAutoRegRoadWorthinessBackLogToVIS), "Push of AutoReg road worthiness backlog to VIS done (run 1")]
        [InlineData(nameof(ServiceScheduler.PushAutoRegTransactionsToRoadTaxesTbl), "Push of AutoReg transactions to the road taxes table done (run 1")]
        [InlineData(nameof(ServiceScheduler.PushAutoRegTransactionsBackLogToRoadTaxesTbl), "Push of AutoReg backlog to the road taxes table done (run 1")]
        public async Task Recurring_job_triggered_in_Hangfire_starts_its_run_on_the_outside_service(string job, string message)
        {
            // TriggerJob takes the recurring job id, here the method name, and returns the id of
            // the job it enqueues, which RunInHangfire then waits on.
            var result = await RunInHangfire(services => ((IRecurringJobManagerV2)services.GetRequiredService<IRecurringJobManager>()).TriggerJob(job));

            Assert.Equal(1, result.StatusId);
            Assert.StartsWith(message, result.StatusMessage);
        }

        [Fact]
        public async Task Jobs_report_failure_and_mark_nothing_while_the_outside_services_are_down()
        {
            _host.Seed(Road("D1"), Payment("C1", "REV1", "B1", 1));
            // Stopping the outside services makes every call from the jobs fail.
            await _host.OutsideServices.StopAsync();

            var roadTaxes = await _host.Scheduler.PushAutoRegTransactionsToRoadTaxesTbl();
            var vis = await _host.Scheduler.PushData();
            var repository = await _host.Scheduler.PushPaymentDetailsToRepository();

            // The two services report -1 and an empty error after the prefix, while the VIS push
            // names vehicle V-D1. Neither D1 nor C1 is marked.
            Assert.Equal((-1, "Service Return this error - "), (roadTaxes.StatusId, roadTaxes.StatusMessage));
            Assert.Equal((-1, "Sorry, your request to push this V-D1 record to VIS can not be process this time. VIS Service is down. Kindly try later."), (vis.StatusId, vis.StatusMessage));
            Assert.Equal((-1, "Service Return this error - "), (repository.StatusId, repository.StatusMessage));
            Assert.False(RoadRow("D1").IsSentToVIS);
            Assert.Null(PaymentRow("C1").isRepositoryUpdate);
        }

        [Fact]
        public async Task PushSingleAutoRegRoadWorthinessToVIS_started_by_its_route_pushes_a_reference_once()
        {
            var job = nameof(ServiceScheduler.PushSingleAutoRegRoadWorthinessToVIS);
            // T9 is not seeded, so only the reference is sent. The second push is refused by VIS
            // as already posted, and a blank reference fails. PushData takes no reference, has no
            // such route and gets 404.
            var first = await RunThroughRoute(job, "T9");
            var repeat = await RunThroughRoute(job, "T9");
            var blank = await RunThroughRoute(job, " ");
            var parameterless = await _host.Client.PostAsync($"/jobs/{nameof(ServiceScheduler.PushData)}/T9", null);

            Assert.Equal((1, "Transaction T9 pushed to VIS"), (first.StatusId, first.StatusMessage));
            Assert.Equal((-1, "Service Return this message - Transaction already Posted"), (repeat.StatusId, repeat.StatusMessage));
            Assert.Equal(-1, blank.StatusId);
            Assert.Equal(HttpStatusCode.NotFound, parameterless.StatusCode);
        }

        [Fact]
        public async Task Backlog_job_triggered_in_Hangfire_marks_unsent_records_sent_and_already_posted_ones_too()
        {
            var earlier = Road("B4", 9);
            earlier.IsSentToVIS = true;
            earlier.VISResponseMsg = "sent before";
            // B3 has another revenue code and B4 is already sent. B2 is pushed alone first, so VIS
            // answers "already Posted" for it during the backlog run.
            _host.Seed(Road("B1", 5), Road("B2", 3), Road("B3", 2, "OTHER"), earlier);
            await _host.Scheduler.PushSingleAutoRegRoadWorthinessToVIS("B2");

            var result = await RunInHangfire(services => ((IRecurringJobManagerV2)services.GetRequiredService<IRecurringJobManager>()).TriggerJob(nameof(ServiceScheduler.PushAutoRegRoadWorthinessBackLogRecordToVISOnlyOneTime)));

            Assert.Equal(1, result.StatusId);
            AssertSent(RoadRow("B1"), "Transaction B1 Posted Successfully");
            // An "already Posted" answer still marks the record sent and stores that text as its
            // message.
            AssertSent(RoadRow("B2"), "Transaction already Posted");
            Assert.False(RoadRow("B3").IsSentToVIS);
            // A record sent before keeps its old message because the backlog run never picks it
            // up.
            Assert.Equal("sent before", RoadRow("B4").VISResponseMsg);
            Assert.Equal(new[] { "B1", "B2" }, await Received("VisPosted"));
        }

        [Fact]
        public async Task PushData_marks_todays_roadworthiness_records_sent_and_leaves_the_rest()
        {
            // Only D1 and D2 are both created today and of revenue RW001.
            _host.Seed(Road("D1"), Road("D2"), Road("D3", 3), Road("D4", 0, "OTHER"));

            var result = await _host.Scheduler.PushData();
            var again = await _host.Scheduler.PushData();

            Assert.Equal(1, result.StatusId);
            AssertSent(RoadRow("D1"), "Transaction D1 Posted Successfully");
            AssertSent(RoadRow("D2"), "Transaction D2 Posted Successfully");
            Assert.False(RoadRow("D3").IsSentToVIS);
            Assert.False(RoadRow("D4").IsSentToVIS);
            Assert.Equal(new[] { "D1", "D2" }, await Received("VisPosted"));
            // The second run finds no unsent record for today and says so.
            Assert.StartsWith("No AutoReg RoadWorthiness Record(s) to push", again.StatusMessage);
        }

        [Fact]
        public async Task PushData_leaves_no_connection_open_to_the_outside_service()
        {
            _host.Seed(Road("D1"), Road("D2"));
            // The port of the first URL the outside services listen on, used to spot connections
            // to them.
            var port = new Uri(_host.OutsideServices.Urls.First()).Port;

            await _host.Scheduler.PushData();

            // Scans the machine's TCP table for an established connection to that port after the
            // job has returned.
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }

        [Fact]
        public async Task VIS_pushes_change_nothing_while_VISNotificationRequire_is_off()
        {
            // The setting is changed on the live configuration before the jobs run. Both jobs then
            // report 1 with a "not activated" message, and send and mark nothing.
            Services.GetRequiredService<IConfiguration>()["AppSettings:VISNotificationRequire"] = "false";
            _host.Seed(Road("N1"));

            var today = await _host.Scheduler.PushData();
            var backlog = await _host.Scheduler.PushAutoRegRoadWorthinessBackLogRecordToVISOnlyOneTime();

            Assert.Equal(1, today.StatusId);
            Assert.StartsWith("Push AutoReg RoadWorthiness Transactions to VIS Service is not activated", today.StatusMessage);
            Assert.Equal(1, backlog.StatusId);
            Assert.StartsWith("Push AutoReg RoadWorthiness Backlog Transactions to VIS Service is not activated", backlog.StatusMessage);
            Assert.False(RoadRow("N1").IsSentToVIS);
            Assert.Empty(await Received("VisPosted"));
        }

        [Fact]
        public async Task PushSingleAutoReg_started_by_its_route_pushes_only_that_reference()
        {
            _host.Seed(Road("S1", 3), Road("S2", 3));

            // " S1 " is trimmed before lookup. The repeat finds nothing because S1 is now sent,
            // and this is reported with StatusId 1 rather than as a failure.
            var result = await RunThroughRoute(nameof(ServiceScheduler.PushSingleAutoReg), " S1 ");
            var repeat = await RunThroughRoute(nameof(ServiceScheduler.PushSingleAutoReg), "S1");

            Assert.Equal((1, "Transaction S1 Posted Successfully"), (result.StatusId, result.StatusMessage));
            AssertSent(RoadRow("S1"), "Transaction S1 Posted Successfully");
            Assert.False(RoadRow("S2").IsSentToVIS);
            Assert.Equal(1, repeat.StatusId);
            Assert.StartsWith("No Record Details found for Transaction Ref. No - S1", repeat.StatusMessage);
        }

        [Fact]
        public async Task VIS_pushes_report_a_rejection_with_its_message_and_mark_nothing()
        {
            // A wrong bearer token makes VIS reply Unauthorized, which each of the three jobs
            // returns as its message with -1.
            Services.GetRequiredService<IConfiguration>()["AppSettings:VISBearer"] = "wrong-bearer";
            _host.Seed(Road("R1"));

            var single = await _host.Scheduler.PushSingleAutoReg("R1");
            var today = await _host.Scheduler.PushData();
            var backlog = await _host.Scheduler.PushAutoRegRoadWorthinessBackLogRecordToVISOnlyOneTime();

            Assert.All(new[] { single, today, backlog }, result => Assert.Equal((-1, "Unauthorized"), (result.StatusId, result.StatusMessage)));
            Assert.False(RoadRow("R1").IsSentToVIS);
        }

        [Fact]
        public async Task PushUnSpecifyAgencyPaymentDetailsToRepository_posts_only_unclassified_payments_with_an_assessment_number()
        {
            // U5's older PaymentDate keeps it out. U2 and U3 are left out for a blank or empty
            // number, and U4 for another revenue.
            var old = Payment("U5", "UNCLASSIFIED", "A5", 0);
            old.PaymentDate = new DateTime(2019, 12, 31);
            _host.Seed(Payment("U1", "UNCLASSIFIED", "A1", 1), Payment("U2", "UNCLASSIFIED", "  ", 2), Payment("U3", "UNCLASSIFIED", "", 3), Payment("U4", "REV1", "B4", 4), old);
            // Newer payments without a number, 100 of them, must not fill the batch ahead of U1.
            _host.Seed(Enumerable.Range(1, 100).Select(i => Payment($"N{i}", "UNCLASSIFIED", " ", 0)).ToArray());

            var result = await _host.Scheduler.PushUnSpecifyAgencyPaymentDetailsToRepository();

            Assert.Equal(1, result.StatusId);
            // The amount 1000 may be written with trailing decimal zeros, which the pattern
            // allows.
            Assert.Matches(@"^Payment Ref\. No\. U1 of 1000(\.0+)? applied to Invoice No\. A1$", result.StatusMessage);
            Assert.True(PaymentRow("U1").isRepositoryUpdate);
            Assert.All(new[] { "U2", "U3", "U4", "U5" }, reference => Assert.Null(PaymentRow(reference).isRepositoryUpdate));
            Assert.Equal(new[] { "U1" }, await Received("UnspecifiedAgency"));
        }

        [Fact]
        public async Task PushPaymentDetailsToRepository_posts_classified_payments_except_road_taxes_and_zero_amounts()
        {
            // ROAD is registered as a road-tax revenue and C2 carries it. C3 has a zero amount, C4
            // is unclassified and C5 has a blank number, so only C1 qualifies, though at 200
            // minutes it is the oldest.
            _host.Seed(new RoadTaxesRevenue { RevenueCode = "ROAD" }, Payment("C1", "REV1", "B1", 200), Payment("C2", "ROAD", "B2", 2), Payment("C3", "REV1", "B3", 3, 0),
                Payment("C4", "UNCLASSIFIED", "A4", 4), Payment("C5", "REV1", " ", 5));
            // Newer skipped rows, 100 of each kind, must not fill the batch ahead of C1.
            _host.Seed(Enumerable.Range(1, 100).SelectMany(i => new[] { Payment($"R{i}", "ROAD", "B", i), Payment($"Z{i}", "REV1", "B", i, 0), Payment($"N{i}", "REV1", " ", i) }).ToArray());

            var result = await _host.Scheduler.PushPaymentDetailsToRepository();

            Assert.Equal((1, "Record updated in collections table successfully For Payment Code B1 for Payment Ref. No - C1"), (result.StatusId, result.StatusMessage));
            Assert.True(PaymentRow("C1").isRepositoryUpdate);
            Assert.All(new[] { "C2", "C3", "C4", "C5" }, reference => Assert.Null(PaymentRow(reference).isRepositoryUpdate));
            Assert.Equal(new[] { "C1" }, await Received("InvoicePayments"));
        }

        [Fact]
        public async Task PushPaymentDetailsToPlatformOwner_flags_the_payments_PayValue_took()
        {
            // Only P1 is both unclassified and taken on PAYVALUE; P2 is on another platform and P3
            // has a classified revenue.
            _host.Seed(Payment("P1", "UNCLASSIFIED", "A1", 1, platform: "PAYVALUE"), Payment("P2", "UNCLASSIFIED", "A2", 2, platform: "SOLAR"), Payment("P3", "REV1", "B3", 3, platform: "PAYVALUE"));

            var result = await _host.Scheduler.PushPaymentDetailsToPlatformOwner();

            Assert.Equal((1, "Record updated successfully in collection database For :- P1"), (result.StatusId, result.StatusMessage));
            Assert.True(PaymentRow("P1").IsPushedToPlatformOwner);
            Assert.False(PaymentRow("P2").IsPushedToPlatformOwner);
            Assert.False(PaymentRow("P3").IsPushedToPlatformOwner);
            Assert.Equal(new[] { "P1" }, await Received("PayValue"));
        }

        [Fact]
        public async Task PushPaymentDetailsToPlatformOwner_does_not_send_a_flagged_payment_and_reports_the_code_it_could_not_read()
        {
            // A payment already flagged as pushed must not be sent again.
            var flagged = Payment("Q1", "UNCLASSIFIED", "A1", 1, platform: "PAYVALUE");
            flagged.IsPushedToPlatformOwner = true;
            _host.Seed(flagged);

            var skipped = await _host.Scheduler.PushPaymentDetailsToPlatformOwner();
            // The lower-case code is still picked up by the next run, which then reports it as an
            // invalid platform code with -1.
            _host.Seed(Payment("Q2", "UNCLASSIFIED", "A2", 2, platform: "payvalue"));
            var invalid = await _host.Scheduler.PushPaymentDetailsToPlatformOwner();

            Assert.Equal(1, skipped.StatusId);
            Assert.StartsWith("No Valid Payment Ref. No. Found", skipped.StatusMessage);
            // Nothing reached PayValue in either run.
            Assert.Empty(await Received("PayValue"));
            Assert.Equal((-1, "Invalid platform code - payvalue"), (invalid.StatusId, invalid.StatusMessage));
        }
    }
}
