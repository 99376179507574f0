/*
 * Checks the normal path of each payment command and query. Each test seeds CollectionReport and
 * lookup rows through TestHost, sends the named request, then compares the JSON reply and the
 * stored rows. The static Payment builder derives its text fields from the reference (payer "Payer
 * R1", receipt "RC-R1", ICMA receipt "IC-R1"), so an assertion can tell which row a value came
 * from; PaymentRuleTests imports it and References as well. Stored rereads rows without tracking
 * so it sees what the handler saved. Several tests seed dates just inside and just outside a
 * window to pin where its edges fall.
 */
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace Backend.Tests
{
    public class PaymentTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The optional utin fills both PayerUtin and PayerID, so a payment built without one has
        /// neither. The optional when sets both PaymentDate and CreatedDate and defaults to now.
        /// </summary>
        internal static CollectionReport Payment(string reference, decimal amount, string utin = null, DateTime? when = null) => new CollectionReport
        {
            MerchantCode = "MRC001", PaymentRefNumber = reference, Amount = amount, PayerName = "Payer " + reference, PayerUtin = utin, PayerID = utin,
            PaymentDate = when ?? DateTime.Now, CreatedDate = when ?? DateTime.Now, ReceiptNo = "RC-" + reference, IcmaReceipt = "IC-" + reference,
            PaymentMethodCode = "CASH", ChannelCode = "BANK", AgencyId = 1, AgencyCode = "AG1", AgencyName = "Lands", RevenueId = 1, RevenueCode = "RV1", RevenueName = "Ground rent",
            DepositSlipNumber = "DS-" + reference, TelephoneNumber = "0803" + reference
        };

        /// <summary>
        /// Returns the paymentRefNumber of each element of a JSON array in the order the reply
        /// lists them, so order assertions test the handler's sort.
        /// </summary>
        internal static string[] References(JsonElement list) => list.EnumerateArray().Select(x => x.GetProperty("paymentRefNumber").GetString()).ToArray();

        /// <summary>
        /// AsNoTracking makes EF Core read the row from the database instead of returning an
        /// instance the context already tracks from seeding, so values written by the handler are
        /// seen.
        /// </summary>
        private CollectionReport Stored(string reference) => _host.Db.CollectionReports.AsNoTracking().Single(x => x.PaymentRefNumber == reference);

        [Fact]
        public async Task AssNormOrCreditNote_applies_the_proposed_amount_to_the_payment()
        {
            _host.Seed(Payment("R1", 500m, "U1"), Payment("R2", 300m, "U2"));

            // Source 2 applies ProposedAmount to an existing payment. Applying 200 to R1's 500
            // leaves a balance of 300, marks R1 used and stores the assessment number.
            var reply = await _host.Send("AssNormOrCreditNoteCommand", new { SourceId = 2, PaymentRefNumber = "R1", ProposedAmount = 200m, AssessmentNo = "AS-1" });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            var stored = Stored("R1");
            Assert.Equal((200m, 300m, "AS-1", true), (stored.AmountUsed, stored.PaymentBalance.Value, stored.AssessmentNo, stored.IsUsed.Value));
            // The other payment of the request's payer set is untouched.
            Assert.Equal(0m, Stored("R2").AmountUsed);
        }

        [Fact]
        public async Task ModifyPaymentDetails_changes_the_payment_and_keeps_the_old_copy()
        {
            // RV2 carries AgencyId 2 and is the second revenue seeded; the test expects R2 to end
            // with both its revenue and agency ids at 2.
            _host.Seed(new CollectionAgency { AgencyCode = "AG1", AgencyName = "Lands" }, new CollectionAgency { AgencyCode = "AG2", AgencyName = "Works" },
                new CollectionRevenue { RevenueCode = "RV1", AgencyId = 1 }, new CollectionRevenue { RevenueCode = "RV2", AgencyId = 2 },
                Payment("R1", 500m), Payment("R2", 300m));

            var reply = await _host.Send("ModifyPaymentDetailsCommand", new { PaymentRefNumber = "R2", PayerName = "Bola", PayerAddress = "Ikeja", AgencyCode = "AG2", AgencyName = "Works", RevenueCode = "RV2", RevenueName = "Permit", PaymentPeriod = "2024" });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            var stored = Stored("R2");
            Assert.Equal(("Bola", "RV2", 2, 2, true), (stored.PayerName, stored.RevenueCode, stored.RevenueId.Value, stored.AgencyId.Value, stored.IsModified));
            Assert.Equal("Payer R1", Stored("R1").PayerName);
            // The single modification row holds R2's values from before the change, including
            // fields the request did not send, such as telephone and deposit slip.
            var copy = _host.Db.CollectionReportModifications.Single();
            Assert.Equal(("R2", "Payer R2", "RV1", "0803R2", "DS-R2"), (copy.PaymentRefNumber, copy.PayerName, copy.RevenueCode, copy.TelephoneNumber, copy.DepositSlipNumber));
        }

        [Fact]
        public async Task DownloadAllPaymentsUpdate_flags_each_payment_as_downloaded()
        {
            _host.Seed(Payment("R1", 500m), Payment("R2", 300m), Payment("R3", 100m));

            var reply = await _host.Send("DownloadAllPaymentsUpdateCommand", new { collectionReportUpdateDetails = new[] { new { PaymentRefNumber = "R1" }, new { PaymentRefNumber = "R3" } } });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(new[] { "R1", "R3" }, _host.Db.CollectionReports.Where(x => x.IsDownloadedToPDMS).Select(x => x.PaymentRefNumber).OrderBy(x => x).ToArray());
        }

        [Fact]
        public async Task GetAllPaymentsForPdms_lists_the_undownloaded_payments_of_the_last_days_or_all_with_the_backlog()
        {
            // OLD sits at 23:00 two days back and TWO at 01:00 yesterday, so the recent window's
            // start falls between them.
            var old = Payment("OLD", 10m, when: DateTime.Today.AddDays(-2).AddHours(23));
            var downloaded = Payment("DONE", 10m);
            downloaded.IsDownloadedToPDMS = true;
            var reversed = Payment("REV", 10m);
            reversed.IsReversed = true;
            var other = Payment("OTHER", 10m);
            other.MerchantCode = "MRC999";
            // Of the six rows, only NOW, TWO and OLD are neither downloaded, reversed nor of
            // another merchant.
            _host.Seed(Payment("NOW", 10m), Payment("TWO", 10m, when: DateTime.Today.AddDays(-1).AddHours(1)), old, downloaded, reversed, other);

            var recent = (await _host.Send("GetAllPaymentsForPdmsQuery", new { IncludeBackLog = false })).GetProperty("data");
            var backlog = (await _host.Send("GetAllPaymentsForPdmsQuery", new { IncludeBackLog = true })).GetProperty("data");

            // The test expects a totalCount of 4 while the list holds only the two recent rows, so
            // the count is not the length of the list.
            Assert.Equal(4, recent.GetProperty("totalCount").GetInt32());
            Assert.Equal(new[] { "NOW", "TWO" }, References(recent.GetProperty("collectionReportDetails")));
            // With the backlog included, OLD is added after the two newer rows, newest first.
            Assert.Equal(new[] { "NOW", "TWO", "OLD" }, References(backlog.GetProperty("collectionReportDetails")));
        }

        [Fact]
        public async Task GetAllPaymentsPendingPayersLedgerPush_lists_payments_with_a_payer_not_yet_pushed()
        {
            var pushed = Payment("PUSHED", 10m, "U3");
            pushed.IsPushedToPayersLedger = true;
            // 101 older rows without a UTIN are seeded in their own call, and none of them may
            // appear in the result.
            _host.Seed(Enumerable.Range(0, 101).Select(i => (object)Payment("NOUTIN" + i, 10m, when: DateTime.Now.AddDays(-2))).ToArray());
            _host.Seed(Payment("R1", 10m, "U1", DateTime.Now.AddDays(-1)), Payment("R2", 10m, "U2"), Payment("BLANK", 10m, "   "), pushed);

            var reply = await _host.Send("GetAllPaymentsPendingPayersLedgerPushQuery", new { });

            // Only R1 and R2 have a real UTIN and are not yet pushed. BLANK, whose UTIN is only
            // spaces, is left out. The two come newest first.
            Assert.Equal(new[] { "R2", "R1" }, References(reply.GetProperty("data")));
        }

        [Fact]
        public async Task GetAllPaymentsWithPagination_returns_the_asked_page_newest_first()
        {
            _host.Seed(Payment("R1", 10m, when: DateTime.Now.AddDays(-3)), Payment("R2", 10m, when: DateTime.Now.AddDays(-2)), Payment("R3", 10m, when: DateTime.Now.AddDays(-1)));

            // Newest first the rows are R3, R2, R1, so page 2 of size 2 skips two and returns R1,
            // while totalCount still counts all three.
            var data = (await _host.Send("GetAllPaymentsWithPaginationQuery", new { PageNumber = 2, PageSize = 2 })).GetProperty("data");

            Assert.Equal(3, data.GetProperty("totalCount").GetInt32());
            Assert.Equal(new[] { "R1" }, References(data.GetProperty("collectionReportDetails")));
        }

        [Fact]
        public async Task GetPaymentDetailsByPayerId_lists_the_payers_payments_and_split_shares()
        {
            var shareInReport = Payment("S2", 20m, "U1");
            shareInReport.IsSplitted = true;
            // S2 exists both as U1's payment flagged as split and as a split share already sent to
            // the collection report. S1 is a share only in the split table, from parent P9.
            _host.Seed(Payment("R1", 500m, "U1"), Payment("R2", 300m, "U2"), shareInReport,
                new CollectionSplittedReport { MerchantCode = "MRC001", PaymentRefNumber = "S1", ParentPaymentRefNumber = "P9", PayerUtin = "U1", PayerName = "Share", Amount = 20m, IcmaReceipt = "IC-S1", PaymentDate = DateTime.Now, CreatedDate = DateTime.Now },
                new CollectionSplittedReport { MerchantCode = "MRC001", PaymentRefNumber = "S2", ParentPaymentRefNumber = "R1", PayerUtin = "U1", PayerName = "Share", Amount = 20m, IcmaReceipt = "IC-S2", PaymentDate = DateTime.Now, CreatedDate = DateTime.Now, SentToCollectionReport = true });

            var data = (await _host.Send("GetPaymentDetailsByPayerIdQuery", new { PayerUtin = "U1" })).GetProperty("data");
            var details = data.GetProperty("collectionReportDetails");

            Assert.Equal(3, data.GetProperty("totalCount").GetInt64());
            // S2 appears once, from its payment row, so a share already sent to the collection
            // report is not listed twice. For payments, receiptNo is expected to show the
            // IcmaReceipt value (IC-R1, not RC-R1).
            Assert.Equal(new[] { "R1:Payer R1:IC-R1", "S2:Payer S2:IC-S2", "S1:Share:IC-S1" }, details.EnumerateArray()
                .Select(x => $"{x.GetProperty("paymentRefNumber")}:{x.GetProperty("payerName")}:{x.GetProperty("receiptNo")}").ToArray());
        }

        [Fact]
        public async Task GetPaymentDetails_lists_the_payments_dated_in_the_window()
        {
            // Rows sit five days back, yesterday at 09:00, today at 08:00, 30 seconds before
            // tomorrow and at tomorrow's midnight.
            _host.Seed(Payment("R1", 10m, when: DateTime.Today.AddDays(-5)), Payment("R2", 10m, when: DateTime.Today.AddDays(-1).AddHours(9)), Payment("R3", 10m, when: DateTime.Today.AddHours(8)),
                Payment("R4", 10m, when: DateTime.Today.AddDays(1).AddSeconds(-30)), Payment("R5", 10m, when: DateTime.Today.AddDays(1)));

            var reply = await _host.Send("GetPaymentDetailsQuery", new { StartDate = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), EndDate = DateTime.Today.ToString("yyyy-MM-dd") });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            // The window from yesterday to today is expected to cover the whole end day, up to but
            // not including the next midnight, so R4 is in while R5 and R1 are out.
            Assert.Equal(new[] { "R2", "R3", "R4" }, References(reply.GetProperty("data")));
        }

        [Fact]
        public async Task GetPaymentsForExternalParty_lists_the_payments_notified_in_the_window()
        {
            // R2 falls at 18:00 yesterday and R3 at 08:00 today, both inside the window; R1 is
            // five days back.
            _host.Seed(Payment("R1", 10m, "U1", DateTime.Today.AddDays(-5)), Payment("R2", 10m, "U2", DateTime.Today.AddHours(-6)), Payment("R3", 10m, "U3", DateTime.Today.AddHours(8)));

            var data = (await _host.Send("GetPaymentsForExternalPartyQuery", new { StartDate = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), EndDate = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") })).GetProperty("data");

            // All three rows are counted as available while only the two inside the window are
            // pulled, listed newest first.
            Assert.Equal((3, 2), (data.GetProperty("totalAvailableRecord").GetInt32(), data.GetProperty("totalPulledRecord").GetInt32()));
            Assert.Equal(new[] { "R3:U3", "R2:U2" }, data.GetProperty("collectionReportDetails").EnumerateArray()
                .Select(x => $"{x.GetProperty("paymentRefNumber")}:{x.GetProperty("payerUtin")}").ToArray());
        }

        [Fact]
        public async Task VerifyPaymentDetails_finds_a_payment_by_its_receipt()
        {
            _host.Seed(Payment("R1", 500m, "U1"), Payment("R2", 300m, "U2"));

            // The PaymentReferenceNo sent is R2's IcmaReceipt, not its payment reference.
            var reply = await _host.Send("VerifyPaymentDetailsQuery", new { PaymentReferenceNo = "IC-R2" });

            Assert.Equal(("R2", 300m), (reply.GetProperty("data").GetProperty("paymentRefNumber").GetString(), reply.GetProperty("data").GetProperty("amount").GetDecimal()));
        }

        [Fact]
        public async Task VerifyPaymentDetailsForAssessmentPurpose_finds_only_a_payers_payment_with_a_balance()
        {
            var used = Payment("USED", 300m, "U2");
            used.AmountUsed = 300m;
            // USED has its whole 300 already used and NOPAYER has no UTIN, so only R1, with a
            // payer and its full 500 as balance, is found.
            _host.Seed(Payment("R1", 500m, "U1"), Payment("NOPAYER", 500m), used);

            var found = await _host.Send("VerifyPaymentDetailsForAssessmentPurposeQuery", new { PaymentReferenceNo = "R1" });
            var noPayer = await _host.Send("VerifyPaymentDetailsForAssessmentPurposeQuery", new { PaymentReferenceNo = "NOPAYER" });
            var noBalance = await _host.Send("VerifyPaymentDetailsForAssessmentPurposeQuery", new { PaymentReferenceNo = "USED" });

            Assert.Equal(500m, found.GetProperty("data").GetProperty("paymentBalance").GetDecimal());
            Assert.False(noPayer.GetProperty("succeeded").GetBoolean());
            Assert.False(noBalance.GetProperty("succeeded").GetBoolean());
        }

        [Fact]
        public async Task VerifyReceiptsDetails_counts_only_the_receipts_that_match()
        {
            // The CASH payment method row is seeded because both payments use that code.
            _host.Seed(new PaymentMethod { PaymentMethodCode = "CASH", PaymentMethodName = "Cash" }, Payment("R1", 100m), Payment("R2", 60m));

            // R1 matches its stored 100, R2 is sent as 50 against a stored 60, and R9 does not
            // exist.
            var reply = await _host.Send("VerifyReceiptsDetailsQuery", new { receiptsDetailsRequest = new[] { new { PaymentRefNumber = "R1", PaymentAmount = 100m }, new { PaymentRefNumber = "R2", PaymentAmount = 50m }, new { PaymentRefNumber = "R9", PaymentAmount = 30m } } });

            var data = reply.GetProperty("data");
            // All three are counted as sent, but only R1 counts as valid, and only its 100 is
            // summed.
            Assert.Equal((3, 1, 100m), (data.GetProperty("totalReceiptSentCount").GetInt32(), data.GetProperty("totalValidReceiptCount").GetInt32(), data.GetProperty("totalValidAmount").GetDecimal()));
            Assert.Equal(new[] { "Receipt Request Matches.", "Receipt Request Mis-matched.", "Receipt Request Not Found." },
                data.GetProperty("receiptsDetails").EnumerateArray().Select(x => x.GetProperty("message").GetString()).ToArray());
        }

        [Fact]
        public async Task GetCollectionSearch_lists_the_completed_collections_of_the_revenue_head()
        {
            // Builds a collection row for head code head with fixed sub-head S1 and type T1, so a
            // test varies only status, head and date.
            Collection Paid(string reference, string head, string status, DateTime when) => new Collection
            {
                PaymentReference = reference, Amount = 10m, RevenueHeadCode = head, RevenueSubHeadCode = "S1", CollectionTypeCode = "T1", PaymentStatus = status, PaymentDate = when, CollectionDate = when
            };
            // C2's upper-case COMPLETED is expected to match. C3 has another head, C4 is pending
            // and C5 falls before the window. C7, at tomorrow's midnight, falls after it, while
            // C6, thirty seconds earlier, is inside.
            _host.Seed(new RevenueHead { RevenueHeadCode = "H1", RevenueHeadName = "Rates" }, new RevenueHead { RevenueHeadCode = "H2", RevenueHeadName = "Fees" },
                new RevenueSubHead { RevenueSubHeadCodeCode = "S1", RevenueSubHeadName = "Shops" }, new VWCollectionTypesWithRevenue { CollectionTypeCode = "T1", CollectionTypeName = "Online" },
                Paid("C1", "H1", "Completed", DateTime.Today.AddHours(9)), Paid("C2", "H1", "COMPLETED", DateTime.Today.AddDays(-1).AddHours(9)), Paid("C3", "H2", "Completed", DateTime.Today),
                Paid("C4", "H1", "Pending", DateTime.Today), Paid("C5", "H1", "Completed", DateTime.Today.AddDays(-3)),
                Paid("C6", "H1", "Completed", DateTime.Today.AddDays(1).AddSeconds(-30)), Paid("C7", "H1", "Completed", DateTime.Today.AddDays(1)));

            var reply = await _host.Send("GetCollectionSearchQuery", new { StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today, CollectionTypeRevenueCode = "T1", RevenueHeadCode = "H1", RevenueSubHeadCode = "S1" });
            var none = await _host.Send("GetCollectionSearchQuery", new { StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today, CollectionTypeRevenueCode = "T1", RevenueHeadCode = "H9", RevenueSubHeadCode = "S1" });

            // Results come oldest first, with head, sub-head and collection type names joined in
            // from the seeded lookups.
            Assert.Equal(new[] { "C2:Rates:Shops:Online", "C1:Rates:Shops:Online", "C6:Rates:Shops:Online" }, reply.GetProperty("data").EnumerateArray()
                .Select(x => $"{x.GetProperty("paymentReference")}:{x.GetProperty("revenueHeadName")}:{x.GetProperty("revenueSubHeadName")}:{x.GetProperty("collectionTypeName")}").ToArray());
            // An unknown head gives a failed reply with "Record not found." rather than an empty
            // success.
            Assert.Equal((false, "Record not found."), (none.GetProperty("succeeded").GetBoolean(), none.GetProperty("message").GetString()));
        }

        [Fact]
        public async Task GenerateOnlineReceipt_keeps_a_pending_payment_then_the_paid_one_from_the_gateway()
        {
            // The first request finds RRR-1 unpaid. The POST to the outside service then marks it
            // paid with 700, so the second request gets Completed.
            var pending = await _host.Send("GenerateOnlineReceiptQuery", new { RefNo = "RRR-1" });
            (await _host.Outside.PostAsJsonAsync("/remita/test/paid/RRR-1", new { amount = 700m })).EnsureSuccessStatusCode();
            var paid = await _host.Send("GenerateOnlineReceiptQuery", new { RefNo = "RRR-1" });

            Assert.False(pending.GetProperty("succeeded").GetBoolean());
            Assert.True(paid.GetProperty("succeeded").GetBoolean());
            Assert.Equal(("Completed", 700m), (paid.GetProperty("data").GetProperty("paymentStatus").GetString(), paid.GetProperty("data").GetProperty("amount").GetDecimal()));
            // Each request saves its own OnlinePayments row, so both the pending attempt with
            // amount 0 and the completed one with 700 remain, in that order.
            Assert.Equal(new[] { "RRR-1:Pending:0", "RRR-1:Completed:700" }, _host.Db.OnlinePayments.AsEnumerable().Select(x => $"{x.RRR}:{x.PaymentStatus}:{x.Amount:0}").ToArray());
        }
    }
}
