/*
 * Checks the refusal paths and edge rules of the payment commands and queries by sending each
 * request through TestHost, then reading the reply and the database it leaves behind. Each test
 * builds its own host and releases it in Dispose, so rows seeded in one test are never seen by
 * another. SeedLookups adds the agency, revenue, bank and branch rows that the credit-note and
 * modification handlers resolve codes against. The Payment and References helpers come from
 * PaymentTests through the static import. Each refusal test checks both the failed reply and that
 * the stored rows are as they were seeded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using static Backend.Tests.PaymentTests;

namespace Backend.Tests
{
    public class PaymentRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets a fresh host and
        /// database.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Seeds the four lookup rows in one call, followed by any extra rows. Revenue RV1 points
        /// at AgencyId 1, the only agency seeded, and branch B1 belongs to bank 011; these are the
        /// codes the requests in this file send.
        /// </summary>
        private void SeedLookups(params object[] rows)
        {
            _host.Seed(new object[] { new CollectionAgency { AgencyCode = "AG1", AgencyName = "Lands" }, new CollectionRevenue { RevenueCode = "RV1", AgencyId = 1 },
                new CollectionBank { BankCode = "011", BankName = "First" }, new CollectionBankBranch { BankCode = "011", BranchCode = "B1", BranchName = "Marina" } }.Concat(rows).ToArray());
        }

        /// <summary>
        /// Each row is a request the handler must refuse. Source 9 is unknown, and source 2 cannot
        /// find R9. Source 2 also asks 600 against R1's balance of 500. Source 3 reuses the
        /// existing reference R1, and source 4 names agency AG9, which is not seeded.
        /// </summary>
        [Theory]
        [InlineData(9, "R1", 100, "AG1", "Transaction Unsuccessful : Unknown Source Id :- 9")]
        [InlineData(2, "R9", 100, "AG1", "Transaction Unsuccessful : Payment Reference No. Not Found For :- R9")]
        [InlineData(2, "R1", 600, "AG1", "Transaction Unsuccessful : Proposed Amount can't be greater than Payment Balance For Payment Ref. No. :- R1")]
        [InlineData(3, "R1", 100, "AG1", "Transaction Unsuccessful : Duplicated Payment Ref. No. Detected. : R1")]
        [InlineData(4, "R7", 100, "AG9", "Transaction Unsuccessful : Unknown Agency Code Detected for Agency Code : AG9")]
        public async Task AssNormOrCreditNote_refuses_what_its_source_cannot_apply(int sourceId, string reference, decimal amount, string agencyCode, string message)
        {
            SeedLookups(Payment("R1", 500m, "U1"));

            var reply = await _host.Send("AssNormOrCreditNoteCommand", new { SourceId = sourceId, PaymentRefNumber = reference, ProposedAmount = amount, AgencyCode = agencyCode, RevenueCode = "RV1", BankCode = "011", BranchCode = "B1" });

            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(message, reply.GetProperty("message").GetString());
            // A single row with AmountUsed still 0 shows that no refused request added a payment
            // or applied any amount to R1.
            Assert.Equal((1, 0m), (_host.Db.CollectionReports.Count(), _host.Db.CollectionReports.Single().AmountUsed));
        }

        [Fact]
        public async Task AssNormOrCreditNote_credit_note_is_recorded_as_a_new_cleared_payment()
        {
            SeedLookups(Payment("R1", 500m));

            // Source 3 sends no PaymentRefNumber, so the handler must build one. The test expects
            // it to begin with bank code 011 and the PaymentDate written as dd-MM-yyyy.
            var reply = await _host.Send("AssNormOrCreditNoteCommand", new { SourceId = 3, ProposedAmount = 250m, AgencyCode = "AG1", RevenueCode = "RV1", BankCode = "011", BranchCode = "B1", PlatFormName = "PORTAL", PayerName = "Chidi", PaymentDate = new DateTime(2024, 5, 10) });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            var note = _host.Db.CollectionReports.Single(x => x.PaymentRefNumber != "R1");
            Assert.StartsWith("011|100CRMPORT|10-05-2024|", note.PaymentRefNumber);
            Assert.StartsWith("RCP", note.ReceiptNo);
            // The new row is expected to be cleared with its whole 250 as balance, and to carry
            // the ids of the seeded agency, revenue and branch.
            Assert.Equal(("DRATETRA", "CLEARED", 250m, 250m, 1, 1, 1), (note.ColProviderCode, note.ValueStatus, note.Amount.Value, note.PaymentBalance.Value, note.AgencyId.Value, note.RevenueId.Value, note.BranchId.Value));
        }

        [Fact]
        public async Task ModifyPaymentDetails_keeps_no_copy_for_an_unknown_revenue_or_a_payment_it_may_not_change()
        {
            // R2 carries an assessment number and R3 a payer id, the two states in which the
            // handler refuses a change; R1 has neither.
            var assessed = Payment("R2", 500m);
            assessed.AssessmentNo = "AS-1";
            var linked = Payment("R3", 500m);
            linked.PayerID = "P1";
            SeedLookups(Payment("R1", 500m), assessed, linked);

            // RV9 is not seeded, so R1 is refused even though the payment itself could be changed.
            var reply = await _host.Send("ModifyPaymentDetailsCommand", new { PaymentRefNumber = "R1", PayerName = "Bola", RevenueCode = "RV9" });
            var unchanged = await _host.Send("ModifyPaymentDetailsCommand", new { PaymentRefNumber = "R2", PayerName = "Bola", RevenueCode = "RV1" });
            var linkedReply = await _host.Send("ModifyPaymentDetailsCommand", new { PaymentRefNumber = "R3", PayerName = "Bola", RevenueCode = "RV1" });

            Assert.Equal("Transaction Unsuccessful. - Unknown Revenue Details RV9", reply.GetProperty("message").GetString());
            Assert.Equal(("Transaction Unsuccessful.", "Transaction Unsuccessful."), (unchanged.GetProperty("message").GetString(), linkedReply.GetProperty("message").GetString()));
            // Every payer name is still the seeded "Payer" plus reference, and no modification
            // copy exists, so a refused change writes nothing at all.
            Assert.Equal(("Payer R1", "Payer R2", "Payer R3", 0), (_host.Db.CollectionReports.Single(x => x.PaymentRefNumber == "R1").PayerName,
                _host.Db.CollectionReports.Single(x => x.PaymentRefNumber == "R2").PayerName, _host.Db.CollectionReports.Single(x => x.PaymentRefNumber == "R3").PayerName, _host.Db.CollectionReportModifications.Count()));
        }

        [Fact]
        public async Task DownloadAllPaymentsUpdate_refuses_an_empty_list()
        {
            _host.Seed(Payment("R1", 500m));

            // An empty update list is refused before any payment is looked at.
            var reply = await _host.Send("DownloadAllPaymentsUpdateCommand", new { collectionReportUpdateDetails = new object[0] });

            Assert.Equal("The request does not contain any valid Payment Ref. No. Kindly contact the Administrator.", reply.GetProperty("message").GetString());
            Assert.False(_host.Db.CollectionReports.Single().IsDownloadedToPDMS);
        }

        [Fact]
        public async Task DownloadAllPaymentsUpdate_reports_unknown_and_already_downloaded_references_and_flags_the_rest()
        {
            var done = Payment("DONE", 10m);
            done.IsDownloadedToPDMS = true;
            _host.Seed(Payment("R1", 500m), Payment("R2", 300m), done);

            // The list mixes an unknown reference, one already flagged and one valid.
            var reply = await _host.Send("DownloadAllPaymentsUpdateCommand", new { collectionReportUpdateDetails = new[] { new { PaymentRefNumber = "R9" }, new { PaymentRefNumber = "DONE" }, new { PaymentRefNumber = "R1" } } });

            Assert.Equal((false, "One or more Payment Reference No. Not Found."), (reply.GetProperty("succeeded").GetBoolean(), reply.GetProperty("message").GetString()));
            // Entries keep request order, with statusId -1 for R9 and DONE and 1 for R1. The
            // overall failed reply does not stop R1 from being flagged, while R2, which the
            // request does not name, stays unflagged.
            Assert.Equal(new[] { "R9:-1", "DONE:-1", "R1:1" }, reply.GetProperty("data").GetProperty("collectionReportUpdate").EnumerateArray()
                .Select(x => $"{x.GetProperty("referenceNumber")}:{x.GetProperty("statusId")}").ToArray());
            Assert.Equal(new[] { "DONE", "R1" }, _host.Db.CollectionReports.Where(x => x.IsDownloadedToPDMS).Select(x => x.PaymentRefNumber).OrderBy(x => x).ToArray());
        }

        /// <summary>
        /// Newest first the rows are R3, R2, R1. A page number and size of 0 are expected to give
        /// one row, R3. Page 3 of size 2 skips four rows, which is past the end, so it fails with
        /// an empty list. totalCount stays 3 in both cases.
        /// </summary>
        [Theory]
        [InlineData(0, 0, true, new[] { "R3" })]
        [InlineData(3, 2, false, new string[0])]
        public async Task GetAllPaymentsWithPagination_keeps_the_page_within_bounds(int pageNumber, int pageSize, bool succeeded, string[] references)
        {
            _host.Seed(Payment("R1", 10m, when: DateTime.Now.AddDays(-3)), Payment("R2", 10m, when: DateTime.Now.AddDays(-2)), Payment("R3", 10m, when: DateTime.Now.AddDays(-1)));

            var reply = await _host.Send("GetAllPaymentsWithPaginationQuery", new { PageNumber = pageNumber, PageSize = pageSize });

            Assert.Equal(succeeded, reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(3, reply.GetProperty("data").GetProperty("totalCount").GetInt32());
            Assert.Equal(references, References(reply.GetProperty("data").GetProperty("collectionReportDetails")));
        }

        [Fact]
        public async Task GenerateOnlineReceipt_without_a_reference_is_refused_by_the_gateway_and_saves_nothing()
        {
            // The test expects the refusal to carry the "Payment reference is required" text and
            // no OnlinePayments row to be written for a reference made of only a space.
            var reply = await _host.Send("GenerateOnlineReceiptQuery", new { RefNo = " " });

            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Contains("Payment reference is required", reply.GetProperty("message").GetString());
            Assert.Empty(_host.Db.OnlinePayments);
        }
    }
}
