/*
 * Exercises vehicle ownership intake, PDMS downloads of vehicles and road taxes, road-tax lookups
 * by customer and VIS notification through the running application's HTTP API. xUnit builds a new
 * instance, and therefore a new TestHost, for each test and disposes it afterwards. Each test
 * seeds rows straight into the database, posts a named command or query, and then checks the JSON
 * reply, the database, or the outside app's recorded state. The helpers fill in fields that do not
 * matter, so each test states only the values that decide its outcome.
 */
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain.Entities;

namespace Backend.Tests
{
    public class VehicleRoadTaxTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();
        /// <summary>
        /// Local midnight of the run day, shared by all tests, used to place rows in today,
        /// yesterday or earlier windows.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Plate number, owner name and amount are derived from the reference, so only the
        /// reference, the receive time and the downloaded flag vary between rows.
        /// </summary>
        private static FRSCVehicleOwnership Vehicle(string reference, DateTime receivedOn, bool downloaded = false) =>
            new FRSCVehicleOwnership { Reference = reference, PlateNumber = "P-" + reference, CustomerName = "Owner " + reference, Amount = 5000, ReceivedOn = receivedOn, IsDownloadedToPDMS = downloaded };

        /// <summary>
        /// The Arabic title and revenue code are derived from the English one; for example
        /// "Licence" gives "Licence (ar)" and "RT-Licence", so one word checks both titles.
        /// </summary>
        private static AutoRegRoadTaxInfo RoadTax(string customerId, decimal fee, string en, bool expired = false) =>
            new AutoRegRoadTaxInfo { CustomerId = customerId, EffectiveFee = fee, PaymentIdDescription = en, PaymentIdDescriptionArabic = en + " (ar)", CollectionRevenueCode = "RT-" + en, isExpiredPaymentWindow = expired };

        /// <summary>
        /// A JSON null list gives an empty array. Otherwise the member of each element is read as a
        /// string and the values are sorted, so assertions do not depend on the order of the reply.
        /// </summary>
        private static string[] Values(JsonElement list, string member) =>
            list.ValueKind == JsonValueKind.Null ? new string[0] : list.EnumerateArray().Select(e => e.GetProperty(member).ToString()).OrderBy(v => v).ToArray();

        [Fact]
        public async Task CreateVehicleOwnership_saves_the_valid_items_and_refuses_the_rest()
        {
            // V1 already exists, so the third item of the request collides with a stored row.
            _host.Seed(Vehicle("V1", Today));

            var reply = await _host.Send("CreateVehicleOwnershipCommand", new
            {
                Request = new object[]
                {
                    new { Reference = "V2", PlateNumber = "ABC-12", CustomerName = "Ade", Amount = 5000 },
                    new { Reference = "V3", PlateNumber = "XYZ-34", CustomerName = "Bola", Amount = 2500 },
                    new { Reference = "V1", PlateNumber = "P-V1", CustomerName = "Owner V1", Amount = 5000 },
                    new { Reference = "V4", PlateNumber = "", CustomerName = "Chi", Amount = 5000 },
                    new { Reference = "V5", PlateNumber = "DEF-56", CustomerName = "Dayo", Amount = 0 },
                    new { Reference = "V2", PlateNumber = "GHI-78", CustomerName = "Efe", Amount = 5000 },
                },
            });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // Statuses follow the request order. V2 and V3 are new, V1 is already stored, V4 has a
            // blank plate and V5 a zero amount. The second V2 is refused as existing because the
            // first V2 of the same batch was accepted. The reply still succeeds because some items
            // were saved.
            Assert.Equal(new[] { "Record received successfully.", "Record received successfully.", "Record already exists.", "Mandatory fields are missing.", "Mandatory fields are missing.", "Record already exists." },
                reply.GetProperty("data").EnumerateArray().Select(e => e.GetProperty("statusMessage").GetString()));
            // Only the seeded V1 and the newly accepted V2 and V3 are stored; the second V2 did
            // not overwrite or duplicate the first.
            Assert.Equal(new[] { "V1", "V2", "V3" }, _host.Db.FRSCVehicleOwnership.Select(v => v.Reference).OrderBy(r => r).ToArray());
        }

        [Fact]
        public async Task CreateVehicleOwnership_fails_when_every_item_is_refused()
        {
            // An empty CustomerName makes the only item invalid.
            var reply = await _host.Send("CreateVehicleOwnershipCommand", new { Request = new object[] { new { Reference = "V1", PlateNumber = "ABC-12", CustomerName = "", Amount = 5000 } } });

            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal("Failed to process all records.", reply.GetProperty("message").GetString());
            // A batch with no accepted item leaves the table untouched.
            Assert.Empty(_host.Db.FRSCVehicleOwnership);
        }

        [Fact]
        public async Task DownloadAllFRSCVehicleOwnershipUpdate_flags_each_reference()
        {
            _host.Seed(Vehicle("V1", Today), Vehicle("V2", Today), Vehicle("V3", Today));

            var reply = await _host.Send("DownloadAllFRSCVehicleOwnershipUpdateCommand", new { UpdateDetails = new[] { new { Reference = "V1" }, new { Reference = "V2" } } });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal("All records updated successfully.", reply.GetProperty("message").GetString());
            // V3 stays unflagged because the request did not name it.
            Assert.Equal(new[] { "V1", "V2" }, _host.Db.FRSCVehicleOwnership.Where(v => v.IsDownloadedToPDMS).Select(v => v.Reference).OrderBy(r => r).ToArray());
        }

        [Fact]
        public async Task DownloadAllFRSCVehicleOwnershipUpdate_reports_unknown_and_already_downloaded_references()
        {
            _host.Seed(Vehicle("V1", Today), Vehicle("V2", Today, downloaded: true));

            // V2 is already downloaded and V9 does not exist, so two of the three references
            // cannot be updated.
            var reply = await _host.Send("DownloadAllFRSCVehicleOwnershipUpdateCommand", new { UpdateDetails = new[] { new { Reference = "V1" }, new { Reference = "V2" }, new { Reference = "V9" } } });
            // An empty list is checked separately from a list whose references fail.
            var empty = await _host.Send("DownloadAllFRSCVehicleOwnershipUpdateCommand", new { UpdateDetails = new object[0] });

            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal("Some records failed to update.", reply.GetProperty("message").GetString());
            // statusId is 1 for the updated V1 and -1 both for the already downloaded V2 and the
            // unknown V9. One failure makes the whole reply unsuccessful even though V1 was
            // updated.
            Assert.Equal(new[] { "V1:1", "V2:-1", "V9:-1" }, reply.GetProperty("data").GetProperty("collectionReportUpdate").EnumerateArray()
                .Select(e => e.GetProperty("referenceNumber").GetString() + ":" + e.GetProperty("statusId").GetInt32()));
            Assert.False(empty.GetProperty("succeeded").GetBoolean());
            // StartsWith, because the message may carry more text after this sentence.
            Assert.StartsWith("The request does not contain any valid Reference No.", empty.GetProperty("message").GetString());
        }

        [Fact]
        public async Task ViewAllFRSCVehicleOwnership_keeps_the_rows_received_from_the_start_through_the_end_day()
        {
            // A fixed date keeps the range checks independent of the day the tests run.
            var day = new DateTime(2024, 5, 7);
            // Before is 23:00 the previous day and After is midnight of the next day, so only
            // Morning (08:00) and Evening (20:00) fall on the chosen day.
            _host.Seed(Vehicle("Before", day.AddHours(-1)), Vehicle("Morning", day.AddHours(8)), Vehicle("Evening", day.AddHours(20)), Vehicle("After", day.AddDays(1)));

            // With the same start and end day, the end must cover the whole day: Evening at 20:00
            // is kept and After at the next midnight is not. The assertion is ordered, so the
            // reply must list rows earliest first.
            var reply = await _host.Send("ViewAllFRSCVehicleOwnershipQuery", new { StartDate = day, EndDate = day });
            // A range with no rows is reported as a failure with a not-found message rather than
            // an empty list.
            var none = await _host.Send("ViewAllFRSCVehicleOwnershipQuery", new { StartDate = day.AddDays(-5), EndDate = day.AddDays(-4) });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(new[] { "Morning", "Evening" }, reply.GetProperty("data").EnumerateArray().Select(e => e.GetProperty("reference").GetString()));
            Assert.False(none.GetProperty("succeeded").GetBoolean());
            Assert.Equal("Transaction Unsuccessful : Record not found.", none.GetProperty("message").GetString());
        }

        [Fact]
        public async Task GetAllFRSCVehicleOwnershipForPdms_gives_yesterday_and_today_or_the_whole_backlog()
        {
            // Today is at 00:01, Yesterday at 01:00 the day before, Older at 23:00 two days back,
            // and Sent is today but already downloaded.
            _host.Seed(Vehicle("Today", Today.AddMinutes(1)), Vehicle("Yesterday", Today.AddDays(-1).AddHours(1)), Vehicle("Older", Today.AddDays(-2).AddHours(23)), Vehicle("Sent", Today.AddMinutes(1), downloaded: true));

            var window = await _host.Send("GetAllFRSCVehicleOwnershipForPdmsQuery", new { IncludeBackLog = false });
            var backlog = await _host.Send("GetAllFRSCVehicleOwnershipForPdmsQuery", new { IncludeBackLog = true });

            Assert.True(window.GetProperty("succeeded").GetBoolean());
            // totalCount counts all four seeded rows, including Older and Sent, not just the rows
            // returned.
            Assert.Equal(4, window.GetProperty("data").GetProperty("totalCount").GetInt64());
            // Without the backlog only today and yesterday are returned; Older falls outside the
            // window and Sent is skipped as already downloaded.
            Assert.Equal(new[] { "Today", "Yesterday" }, Values(window.GetProperty("data").GetProperty("frscVehicleOwnershipPulledDetails"), "reference"));
            // The backlog adds Older but still leaves out the downloaded Sent.
            Assert.Equal(new[] { "Older", "Today", "Yesterday" }, Values(backlog.GetProperty("data").GetProperty("frscVehicleOwnershipPulledDetails"), "reference"));
        }

        [Fact]
        public async Task GetAllFRSCVehicleOwnershipForPdms_reads_the_newest_500_rows()
        {
            // 500 ten-day-old rows are saved before New, so reading the first 500 rows in stored
            // order would leave New out.
            _host.Seed(Enumerable.Range(1, 500).Select(i => (object)Vehicle("Old" + i, Today.AddDays(-10))).ToArray());
            _host.Seed(Vehicle("New", Today.AddMinutes(1)));

            var window = await _host.Send("GetAllFRSCVehicleOwnershipForPdmsQuery", new { IncludeBackLog = false });
            var backlog = await _host.Send("GetAllFRSCVehicleOwnershipForPdmsQuery", new { IncludeBackLog = true });

            // New is found among 501 undownloaded rows, which shows the read takes the newest
            // rows.
            Assert.Equal(new[] { "New" }, Values(window.GetProperty("data").GetProperty("frscVehicleOwnershipPulledDetails"), "reference"));
            // New comes first in the backlog, so the backlog is listed newest first.
            Assert.Equal("New", backlog.GetProperty("data").GetProperty("frscVehicleOwnershipPulledDetails")[0].GetProperty("reference").GetString());
        }

        [Fact]
        public async Task GetAllRoadTaxesForPdms_gives_yesterday_and_today_with_their_lines()
        {
            // T4 is today's but already downloaded. Only T1 and T3 have lines, and T3 with its
            // line is two days old.
            _host.Seed(
                new RoadTaxesRecord { TransactionRefNo = "T1", PaymentRefNumber = "R1", Amount = 7500, Address = "1 Marina", DateCreated = Today.AddMinutes(1), IssueDate = "2024-05-10" },
                new RoadTaxesRecord { TransactionRefNo = "T2", PaymentRefNumber = "R2", Amount = 7500, DateCreated = Today.AddDays(-1).AddHours(1), IssueDate = "2024-05-09" },
                new RoadTaxesRecord { TransactionRefNo = "T3", PaymentRefNumber = "R3", Amount = 7500, DateCreated = Today.AddDays(-2).AddHours(23), IssueDate = "2024-05-08" },
                new RoadTaxesRecord { TransactionRefNo = "T4", PaymentRefNumber = "R4", Amount = 7500, DateCreated = Today, IsDownloadedToPDMS = true },
                new RoadTaxesTransactionDetails { TransactionRefNo = "T1", ProductCode = "LIC", Amount = 5000, CreationTime = Today.AddMinutes(1) },
                new RoadTaxesTransactionDetails { TransactionRefNo = "T3", ProductCode = "LIC", Amount = 5000, CreationTime = Today.AddDays(-2).AddHours(23) });

            var reply = await _host.Send("DownloadAllRoadTaxesPdmsQuery", new { IncludeBackLog = false });
            var backlog = await _host.Send("DownloadAllRoadTaxesPdmsQuery", new { IncludeBackLog = true });

            var data = reply.GetProperty("data");
            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // totalCount covers all four records, including the downloaded T4.
            Assert.Equal(4, data.GetProperty("totalCount").GetInt64());
            // Ordered comparison: today's R1 comes before yesterday's R2, so the reply is newest
            // first.
            Assert.Equal(new[] { "R1", "R2" }, data.GetProperty("roadTaxesDetails").EnumerateArray().Select(e => e.GetProperty("paymentRefNumber").GetString()));
            // The record's Address is returned as payerAddress.
            Assert.Equal("1 Marina", data.GetProperty("roadTaxesDetails")[0].GetProperty("payerAddress").GetString());
            // Only T1's line is within the window; T3's line is as old as its record.
            Assert.Equal(new[] { "T1" }, Values(data.GetProperty("roadTaxesTransactionDetails"), "transactionRefNo"));
            // The backlog adds R3 but still leaves out the downloaded R4.
            Assert.Equal(new[] { "R1", "R2", "R3" }, Values(backlog.GetProperty("data").GetProperty("roadTaxesDetails"), "paymentRefNumber"));
            Assert.Equal(new[] { "T1", "T3" }, Values(backlog.GetProperty("data").GetProperty("roadTaxesTransactionDetails"), "transactionRefNo"));
        }

        [Fact]
        public async Task GetAllRoadTaxesDetailsForPdms_gives_the_lines_of_yesterday_and_today()
        {
            // 500 older unsent lines, saved first, must not keep today's lines out of the 500 read.
            _host.Seed(Enumerable.Range(1, 500).Select(i => new RoadTaxesTransactionDetails { TransactionRefNo = $"OLD{i}", ProductCode = "LIC", Amount = 5000, CreationTime = Today.AddDays(-10) }).ToArray());
            // Saved after the 500 old lines: T1 is today, T2 yesterday, T3 two days back, and T4
            // is today but already downloaded.
            _host.Seed(
                new RoadTaxesTransactionDetails { TransactionRefNo = "T1", ProductCode = "LIC", Amount = 5000, CreationTime = Today.AddMinutes(1) },
                new RoadTaxesTransactionDetails { TransactionRefNo = "T2", ProductCode = "PLT", Amount = 2500, CreationTime = Today.AddDays(-1).AddHours(1) },
                new RoadTaxesTransactionDetails { TransactionRefNo = "T3", ProductCode = "LIC", Amount = 5000, CreationTime = Today.AddDays(-2).AddHours(23) },
                new RoadTaxesTransactionDetails { TransactionRefNo = "T4", ProductCode = "LIC", Amount = 5000, CreationTime = Today, IsDownloadedToPDMS = true });

            var reply = await _host.Send("DownloadAllRoadTaxesDetailsPdmsQuery", new { IncludeBackLog = false });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // 504 is the 500 old lines plus T1 to T4, so totalCount includes lines outside the
            // window and downloaded ones.
            Assert.Equal(504, reply.GetProperty("data").GetProperty("totalCount").GetInt64());
            // Only the two window lines that are not yet downloaded come back, newest first,
            // despite the 500 older unsent lines ahead of them.
            Assert.Equal(new[] { "T1", "T2" }, reply.GetProperty("data").GetProperty("roadTaxesTransactionDetails").EnumerateArray().Select(e => e.GetProperty("transactionRefNo").GetString()));
        }

        [Fact]
        public async Task GetRoadTaxesPaymentDetailsBycustomerId_lists_the_open_items_of_the_customer()
        {
            // C1 has two open items and one with an expired payment window. C2's item belongs to
            // another customer.
            _host.Seed(RoadTax("C1", 5000, "Licence"), RoadTax("C1", 2500, "Plate"), RoadTax("C1", 900, "Expired", expired: true), RoadTax("C2", 100, "Other"));

            var reply = await _host.Send("GetRoadTaxesPaymentDetailsBycustomerIdQuery", new { CustomerId = "C1" });
            // A whitespace-only id counts as missing.
            var blank = await _host.Send("GetRoadTaxesPaymentDetailsBycustomerIdQuery", new { CustomerId = " " });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // title_en comes from the English description and title_ar from the Arabic one. The
            // expired item and C2's item are left out.
            Assert.Equal(new[] { "Licence:Licence (ar)", "Plate:Plate (ar)" }, reply.GetProperty("data").GetProperty("paymentCategories").EnumerateArray()
                .Select(e => e.GetProperty("title_en").GetString() + ":" + e.GetProperty("title_ar").GetString()).OrderBy(t => t));
            Assert.False(blank.GetProperty("succeeded").GetBoolean());
            Assert.Equal("The request does not contain any valid Customer Id.", blank.GetProperty("message").GetString());
        }

        [Fact]
        public async Task MoveRecordToRoadTaxesTbl_turns_each_open_item_into_a_revenue_and_closes_it()
        {
            // The existing revenue with RevenueId 578 lets the assertion tell the rows created by
            // the move apart from earlier ones.
            _host.Seed(new CollectionRevenue { RevenueId = 578, RevenueCode = "R578", RevenueName = "Existing" }, RoadTax("C1", 5000, "Licence"), RoadTax("C1", 2500, "Plate"), RoadTax("C2", 100, "Other"));

            var reply = await _host.Send("MoveRecordToRoadTaxesTblQuery", new { CustomerId = "C1" });
            var after = await _host.Send("GetRoadTaxesPaymentDetailsBycustomerIdQuery", new { CustomerId = "C1" });
            var blank = await _host.Send("MoveRecordToRoadTaxesTblQuery", new { CustomerId = "" });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // Each open C1 item becomes one revenue carrying both descriptions and its
            // EffectiveFee as the amount, for example "Licence:Licence (ar):5000".
            Assert.Equal(new[] { "Licence:Licence (ar):5000", "Plate:Plate (ar):2500" }, _host.Db.CollectionRevenues.Where(r => r.RevenueId != 578).AsEnumerable()
                .Select(r => $"{r.PaymentIdDescription}:{r.PaymentIdDescriptionArabic}:{r.Amount:0}").OrderBy(t => t));
            // After the move, the lookup finds no open items for C1, so the moved items were
            // closed.
            Assert.Equal(0, after.GetProperty("data").GetProperty("paymentCategories").GetArrayLength());
            // Another customer's open item is left untouched.
            Assert.False(_host.Db.AutoRegRoadTaxInfo.Single(r => r.CustomerId == "C2").isExpiredPaymentWindow);
            // An empty customer id is refused.
            Assert.False(blank.GetProperty("succeeded").GetBoolean());
        }

        [Fact]
        public async Task NotifyVIS_pushes_the_reference_once_through_the_VIS_job_service()
        {
            // Nothing is seeded; the reference goes straight to the VIS job service on the outside
            // app.
            var reply = await _host.Send("NotifyVISCommand", new { TransactionRefNo = "T1" });
            var repeat = await _host.Send("NotifyVISCommand", new { TransactionRefNo = "T1" });
            var blank = await _host.Send("NotifyVISCommand", new { TransactionRefNo = " " });
            // The outside app's /test/state shows which references reached it.
            var state = await _host.Outside.GetFromJsonAsync<JsonElement>("/test/state");

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // T1 was recorded once although it was sent twice, and the blank reference was never
            // posted.
            Assert.Equal(new[] { "T1" }, state.GetProperty("VisPosted").EnumerateArray().Select(e => e.GetString()));
            Assert.False(repeat.GetProperty("succeeded").GetBoolean());
            // On the repeat the outside service answers that the reference was already posted, and
            // the handler passes that answer on inside its own failure message.
            Assert.Equal("Transaction Unsuccessful. Reason: Service Return this message - Transaction already Posted", repeat.GetProperty("message").GetString());
            Assert.False(blank.GetProperty("succeeded").GetBoolean());
        }
    }
}
