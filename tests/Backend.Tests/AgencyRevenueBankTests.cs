/*
 * xUnit tests for the agency, revenue and bank lookups and for CreateRevenueCommand. Each test
 * seeds entities into its own TestHost, sends a request by name with an anonymous object as its
 * payload, and checks the JSON reply's succeeded, message and data fields or the rows left in
 * _host.Db. SeedAgencies and SeedBanks build one fixed set of rows whose flags cover each filter:
 * active or not, internal, another merchant, and bill, payer or optional validation. Every
 * expected list below can be traced back to those rows. Several tests send a query before seeding
 * to pin the failure message of an empty store.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Domain.Entities;

namespace Backend.Tests
{
    public class AgencyRevenueBankTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test starts with its
        /// own TestHost, and Dispose releases it when the test ends.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The name is "Rev " plus the code, so code "100" gets "Rev 100", which the duplicate-name
        /// case of CreateRevenue relies on; by default the revenue is active, external and needs no
        /// validation.
        /// </summary>
        private static CollectionRevenue Revenue(int id, int agencyId, string code, bool bill = false, bool payer = false, bool optional = false, bool active = true, bool isInternal = false) =>
            new CollectionRevenue { RevenueId = id, AgencyId = agencyId, RevenueCode = code, RevenueName = "Rev " + code, BillValidationRequired = bill, PayerValidationRequired = payer, ValidationIsOptional = optional, IsActive = active, isInternal = isInternal };

        // Agencies A1, A2 (merchant MRC001), A3 (internal), A4 (another merchant); revenue PAYE is an online exception.
        private void SeedAgencies(bool withException = true)
        {
            var bill = Revenue(2, 4, "400", bill: true);
            var optional = Revenue(3, 2, "200", optional: true);
            (bill.Amount, optional.MinimunAmount) = (7, 5);
            // Revenues 100 and PAYE on A1 need payer validation, 400 on A4 needs a bill and 200 on
            // A2 is optional. 101 on A1 is inactive and 201 on A2 is internal, so neither appears
            // in any expected list below.
            _host.Seed(new CollectionAgency { AgencyId = 1, AgencyCode = "A1", AgencyName = "Zeta Agency", MerchantCode = "MRC001", IsActive = true },
                new CollectionAgency { AgencyId = 2, AgencyCode = "A2", AgencyName = "Alpha Agency", MerchantCode = "MRC001", IsActive = true },
                new CollectionAgency { AgencyId = 3, AgencyCode = "A3", AgencyName = "Inner Agency", MerchantCode = "MRC001", IsActive = true, isInternal = true },
                new CollectionAgency { AgencyId = 4, AgencyCode = "A4", AgencyName = "Other Merchant", MerchantCode = "OTHER", IsActive = true },
                Revenue(1, 1, "100", payer: true), bill, optional, Revenue(4, 1, "PAYE", payer: true),
                Revenue(5, 1, "101", payer: true, active: false), Revenue(6, 2, "201", payer: true, isInternal: true));
            // Only with this row is PAYE an online exception, which decides the mode 4 cases of
            // GetAllRevenueByAgencyIdForPayments.
            if (withException)
            {
                _host.Seed(new PaymentOnlineRevenueException { RevenueCode = "PAYE", IsActive = true });
            }
        }

        private void SeedBanks()
        {
            // Banks 011 and 058 are active and external, 999 is internal and 070 is inactive;
            // branch B9 is inactive and B4 belongs to the internal bank.
            _host.Seed(new CollectionBank { BankCode = "011", BankName = "First Bank", CbnCode = "C011", IsActive = true },
                new CollectionBank { BankCode = "058", BankName = "Guaranty Bank", CbnCode = "C058", IsActive = true },
                new CollectionBank { BankCode = "999", BankName = "Inner Bank", IsActive = true, isInternal = true },
                new CollectionBank { BankCode = "070", BankName = "Closed Bank", IsActive = false },
                new CollectionBankBranch { BankCode = "011", BranchCode = "B1", BranchName = "Marina", IsActive = true },
                new CollectionBankBranch { BankCode = "011", BranchCode = "B2", BranchName = "Ikeja", IsActive = true },
                new CollectionBankBranch { BankCode = "011", BranchCode = "B9", BranchName = "Old", IsActive = false },
                new CollectionBankBranch { BankCode = "058", BranchCode = "B3", BranchName = "Abuja", IsActive = true },
                new CollectionBankBranch { BankCode = "999", BranchCode = "B4", BranchName = "Inner", IsActive = true });
        }

        /// <summary>
        /// Joins one string field of each element of the reply's data array with commas, so both
        /// order and repeats are part of each assertion.
        /// </summary>
        private static string List(JsonElement reply, string field) =>
            string.Join(",", reply.GetProperty("data").EnumerateArray().Select(x => x.GetProperty(field).GetString()));

        private static void Fails(JsonElement reply, string message)
        {
            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(message, reply.GetProperty("message").GetString());
        }

        [Fact]
        public async Task GetAllAgenciesRevenue_joins_active_revenues_to_the_merchants_agencies()
        {
            Fails(await _host.Send("GetAllAgenciesRevenueQuery", new { }), "Transaction Unsuccessful : Record not found.");
            SeedAgencies();

            var reply = await _host.Send("GetAllAgenciesRevenueQuery", new { });

            // 400 is left out because its agency A4 has merchant OTHER, 101 because it is inactive
            // and 201 because it is internal. The expected order puts Alpha Agency's 200 ahead of
            // Zeta Agency's 100 and PAYE.
            Assert.Equal("200,100,PAYE", List(reply, "revenueCode"));
            Assert.Equal("Alpha Agency,Zeta Agency,Zeta Agency", List(reply, "agencyName"));
        }

        [Fact]
        public async Task GetAllAgencyByMerchantCode_lists_the_merchants_external_agencies()
        {
            SeedAgencies();

            // A3 is left out as internal and A4 as belonging to merchant OTHER, leaving A1 and A2.
            Assert.Equal("A1,A2", List(await _host.Send("GetAllAgencyByMerchantCodeQuery", new { MerchantCode = "MRC001" }), "agencyCode"));
            Fails(await _host.Send("GetAllAgencyByMerchantCodeQuery", new { MerchantCode = "NONE" }), "Transaction Unsuccessful : Record not found for Merchant Code : NONE");
        }

        [Fact]
        public async Task GetAllAgencyByMerchantCode_for_bills_lists_agencies_with_revenues_needing_no_bill()
        {
            SeedAgencies();

            // With BillPurpose set, merchant code NONE, which fails on its own in the test above,
            // still gets a list. A2 (200) and A1 (100, PAYE) have revenues needing no bill, while
            // A4's only revenue, 400, needs one and A3 has none. Alpha comes before Zeta.
            var reply = await _host.Send("GetAllAgencyByMerchantCodeQuery", new { MerchantCode = "NONE", BillPurpose = "true" });

            Assert.Equal("A2,A1", List(reply, "agencyCode"));
        }

        [Fact]
        public async Task GetAllAgencyForPayment_picks_agencies_by_the_validation_of_their_revenues()
        {
            SeedAgencies();

            // A merchant code of only a space counts as missing.
            Fails(await _host.Send("GetAllAgencyForPaymentQuery", new { MerchantCode = " ", Mode = 1 }), "The request does not contain any valid Merchant Code. Kindly check and try again.");
            // Mode 1 gives agencies with payer-validated revenues (A1 via 100 and PAYE, since A2's
            // 201 is internal), mode 2 bill-validated ones (A4 via 400) and mode 3 optional ones
            // (A2 via 200). Mode 0 gives all three in the order Alpha, Other Merchant, Zeta. A4 is
            // listed although its merchant is OTHER, not MRC001.
            foreach (var (mode, agencies) in new[] { (1, "A1"), (2, "A4"), (3, "A2"), (0, "A2,A4,A1") })
            {
                Assert.Equal(agencies, List(await _host.Send("GetAllAgencyForPaymentQuery", new { MerchantCode = "MRC001", Mode = mode }), "agencyCode"));
            }
        }

        [Fact]
        public async Task GetAllIGRBanks_lists_the_active_external_banks()
        {
            Fails(await _host.Send("GetAllIGRBanksQuery", new { }), "Transaction Unsuccessful : Record not found.");
            SeedBanks();

            // Only 011 and 058 remain: 999 is dropped as internal and 070 as inactive.
            Assert.Equal("First Bank,Guaranty Bank", List(await _host.Send("GetAllIGRBanksQuery", new { }), "bankName"));
        }

        [Fact]
        public async Task GetAllIGRBanksForInterUse_lists_the_active_banks_internal_ones_too()
        {
            Fails(await _host.Send("GetAllIGRBanksForInterUseQuery", new { }), "Transaction Unsuccessful : Record not found.");
            SeedBanks();

            // The internal bank 999 is now included; the inactive 070 still is not.
            Assert.Equal("011,058,999", List(await _host.Send("GetAllIGRBanksForInterUseQuery", new { }), "bankCode"));
        }

        [Fact]
        public async Task GetAllIGRBanksBranch_lists_the_active_branches_of_a_bank_by_name()
        {
            SeedBanks();

            // B9 is inactive, and the other branches of 011 are expected in name order, Ikeja (B2)
            // before Marina (B1).
            Assert.Equal("B2,B1", List(await _host.Send("GetAllIGRBanksBranchQuery", new { BankCode = "011" }), "branchCode"));
            Fails(await _host.Send("GetAllIGRBanksBranchQuery", new { BankCode = "777" }), "Transaction Unsuccessful : Record not found for Bank Code : 777");
        }

        [Fact]
        public async Task GetAllIGRBanksAndBranches_pairs_external_banks_with_their_branches()
        {
            Fails(await _host.Send("GetAllIGRBanksAndBranchesQuery", new { }), "Transaction Unsuccessful : Record not found.");
            SeedBanks();

            var reply = await _host.Send("GetAllIGRBanksAndBranchesQuery", new { });

            // Only the start of each list is pinned: Guaranty Bank's B3 comes first, then First
            // Bank's B2 and B1, each paired with its bank's CbnCode. The internal bank's branch B4
            // must not appear at all.
            Assert.StartsWith("B3,B2,B1", List(reply, "branchCode"));
            Assert.StartsWith("C058,C011,C011", List(reply, "cbnBankCode"));
            Assert.DoesNotContain("B4", List(reply, "branchCode"));
        }

        [Fact]
        public async Task GetAllRevenueByAgencyId_lists_the_active_external_revenues_of_an_agency()
        {
            SeedAgencies();

            // Agency 1 owns 100, PAYE and the inactive 101, so only 100 and PAYE are listed;
            // agency 9 has no revenues and fails.
            Assert.Equal("100,PAYE", List(await _host.Send("GetAllRevenueByAgencyIdQuery", new { AgencyId = 1 }), "revenueCode"));
            Fails(await _host.Send("GetAllRevenueByAgencyIdQuery", new { AgencyId = 9 }), "Transaction Unsuccessful : Record not found for Agency Id : 9");
        }

        [Fact]
        public async Task GetAllRevenueByAgencyId_for_invoices_leaves_out_revenues_needing_a_bill_only()
        {
            SeedAgencies();

            // Agency 4's only revenue, 400, needs a bill, so it is listed normally, but the
            // InvoicePurpose request leaves nothing and fails.
            Assert.Equal("400", List(await _host.Send("GetAllRevenueByAgencyIdQuery", new { AgencyId = 4 }), "revenueCode"));
            Fails(await _host.Send("GetAllRevenueByAgencyIdQuery", new { AgencyId = 4, InvoicePurpose = true }), "Transaction Unsuccessful : Record not found for Agency Id : 4");
        }

        [Theory]
        [InlineData(1, 1, "100")]
        [InlineData(4, 2, "400")]
        [InlineData(2, 3, "200")]
        [InlineData(1, 4, "PAYE")]
        [InlineData(1, 0, "100,PAYE")]
        public async Task GetAllRevenueByAgencyIdForPayments_picks_revenues_by_mode_and_the_online_exceptions(int agencyId, int mode, string revenues)
        {
            SeedAgencies();

            // Mode 1 gives A1's payer-validated 100 but not PAYE, which is an online exception.
            // Mode 2 gives A4's bill-validated 400, mode 3 A2's optional 200, mode 4 only PAYE,
            // and mode 0 both of A1's active revenues.
            var reply = await _host.Send("GetAllRevenueByAgencyIdForPaymentsQuery", new { AgencyId = agencyId, Mode = mode });

            Assert.Equal(revenues, List(reply, "revenueCode"));
        }

        [Fact]
        public async Task GetAllRevenueByAgencyIdForPayments_fails_for_mode_4_without_online_exceptions_and_for_an_agency_without_revenues()
        {
            SeedAgencies(withException: false);

            // Without the online exception row, mode 4 finds no revenue for agency 1 and fails
            // with an empty data array; agency 77 has no revenues and fails in mode 1.
            var reply = await _host.Send("GetAllRevenueByAgencyIdForPaymentsQuery", new { AgencyId = 1, Mode = 4 });
            var none = await _host.Send("GetAllRevenueByAgencyIdForPaymentsQuery", new { AgencyId = 77, Mode = 1 });

            Assert.False(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal("Revenue is yet to be set up for the is mode 4. Record not found for Agency Id : 1", reply.GetProperty("message").GetString());
            Assert.Equal(0, reply.GetProperty("data").GetArrayLength());
            Assert.False(none.GetProperty("succeeded").GetBoolean());
            Assert.Equal("Record not found for Agency Id : 77", none.GetProperty("message").GetString());
        }

        [Fact]
        public async Task GetAllRevenuePaymentsByRevenueCode_gives_the_revenue_with_its_amount()
        {
            SeedAgencies();

            // Single also checks that exactly one row comes back; amount 7 is the Amount set on
            // revenue 400 in SeedAgencies.
            var row = (await _host.Send("GetAllRevenuePaymentsByRevenueCodeQuery", new { RevenueCode = "400" })).GetProperty("data").EnumerateArray().Single();

            Assert.Equal(4, row.GetProperty("agencyId").GetInt32());
            Assert.Equal(7m, row.GetProperty("amount").GetDecimal());
            Assert.True(row.GetProperty("billValidationRequired").GetBoolean());
            // Revenue 101 exists but is inactive, so it is reported as not found.
            Fails(await _host.Send("GetAllRevenuePaymentsByRevenueCodeQuery", new { RevenueCode = "101" }), "Record not found : Record not found for Revenue Code : 101");
        }

        [Fact]
        public async Task GetAllRevenuePaymentsDetails_lists_revenues_with_their_agencies()
        {
            SeedAgencies();

            var reply = await _host.Send("GetAllRevenuePaymentsDetailsQuery", new { SecretKey = "key" });

            // All four active external revenues appear in agency-name order: Alpha (200), Other
            // Merchant (400), Zeta (100, PAYE). data[1] is 400, whose BillValidationRequired was
            // seeded true but is expected false in this reply without Purpose.
            Assert.Equal("200,400,100,PAYE", List(reply, "revenueCode"));
            Assert.False(reply.GetProperty("data")[1].GetProperty("billValidationRequired").GetBoolean());
            // A key of only a space and a missing key give the same failure.
            Fails(await _host.Send("GetAllRevenuePaymentsDetailsQuery", new { SecretKey = " " }), "The request does not contain any valid Secret Key. Kindly check and try again.");
            Fails(await _host.Send("GetAllRevenuePaymentsDetailsQuery", new { }), "The request does not contain any valid Secret Key. Kindly check and try again.");
        }

        [Fact]
        public async Task GetAllRevenuePaymentsDetails_for_payment_keeps_the_rules_and_drops_the_keys_agencies()
        {
            SeedAgencies();
            // This row ties the key "key" to agency A1, so A1's revenues 100 and PAYE drop out of
            // the Purpose replies below.
            _host.Seed(new PaymentProviderAgencyException { SecretKey = "key", AgencyCode = "A1", IsActive = true });

            var all = await _host.Send("GetAllRevenuePaymentsDetailsQuery", new { SecretKey = "key", Purpose = "true" });
            var one = (await _host.Send("GetAllRevenuePaymentsDetailsQuery", new { SecretKey = "key", Purpose = "true", RevenueCode = "200" })).GetProperty("data").EnumerateArray().Single();

            // With Purpose set, 400 keeps its bill flag true, unlike in the reply without Purpose.
            // The single 200 row reports maximumAmountAllowed 5, the MinimunAmount seeded on it.
            Assert.Equal("200,400", List(all, "revenueCode"));
            Assert.True(all.GetProperty("data")[1].GetProperty("billValidationRequired").GetBoolean());
            Assert.Equal("Alpha Agency", one.GetProperty("agencyName").GetString());
            Assert.Equal(5m, one.GetProperty("maximumAmountAllowed").GetDecimal());
        }

        [Fact]
        public async Task GetRevenueDetails_gives_the_revenue_with_its_agency()
        {
            SeedAgencies();

            var data = (await _host.Send("GetRevenueDetailsQuery", new { RevenueCode = "200" })).GetProperty("data");

            Assert.Equal("A2", data.GetProperty("agencyCode").GetString());
            Assert.Equal("Rev 200", data.GetProperty("revenueName").GetString());
            // An unknown code fails with the code itself as the message detail.
            Fails(await _host.Send("GetRevenueDetailsQuery", new { RevenueCode = "XXX" }), "Transaction Unsuccessful : XXX");
        }

        [Fact]
        public async Task CreateRevenue_adds_a_revenue_with_the_given_code_to_the_agency()
        {
            SeedAgencies();

            // MANUAL mode takes the given code, which comes back as the message.
            var reply = await _host.Send("CreateRevenueCommand", new { AgencyCode = "A2", RevenueName = "Permit", Mode = "MANUAL", RevenueCode = "M-1" });

            Assert.Equal("M-1", reply.GetProperty("message").GetString());
            var revenue = _host.Db.CollectionRevenues.Single(x => x.RevenueCode == "M-1");
            // The new revenue is attached to the agency with code A2, is active and is marked
            // internal.
            Assert.Equal((2, "Permit", true, true), (revenue.AgencyId, revenue.RevenueName, revenue.IsActive, revenue.isInternal));
        }

        [Fact]
        public async Task CreateRevenue_generates_the_next_number_after_the_newest_numeric_code()
        {
            _host.Seed(new CollectionAgency { AgencyId = 2, AgencyCode = "A2", AgencyName = "Alpha Agency", IsActive = true });

            await _host.Send("CreateRevenueCommand", new { AgencyCode = "A2", RevenueName = "Lettered", Mode = "MANUAL", RevenueCode = "ABC" });
            var first = await _host.Send("CreateRevenueCommand", new { AgencyCode = "A2", RevenueName = "First", Mode = "AUTO_GENERATE" });
            // A revenue without a code, as MoveRecordToRoadTaxesTbl makes them.
            _host.Seed(new CollectionRevenue { RevenueName = "Licence", AgencyId = 2 });
            var next = await _host.Send("CreateRevenueCommand", new { AgencyCode = "A2", RevenueName = "Next", Mode = "AUTO_GENERATE" });

            // ABC is not numeric, so the first generated code is 1. The row without a code does
            // not count, so the next is 1 + 1 = 2. In the final listing a null code joins as an
            // empty entry, giving ABC,1,,2.
            Assert.Equal("1", first.GetProperty("message").GetString());
            Assert.Equal("2", next.GetProperty("message").GetString());
            Assert.Equal("ABC,1,,2", string.Join(",", _host.Db.CollectionRevenues.OrderBy(x => x.RevenueId).Select(x => x.RevenueCode)));
        }

        [Theory]
        [InlineData("A2", "Rev 100", "Z1", "This Revenue name already exist")]
        [InlineData("A2", "Permit", "100", "This Revenue code already exist, please try another one")]
        [InlineData("ZZ", "Permit", "Z1", "The agency is invalid, please choose a valid agency with an approved agency code")]
        [InlineData("A2", "Permit", null, "Kindly provide an Revenue code for this mode")]
        public async Task CreateRevenue_refuses_repeats_unknown_agencies_and_a_missing_manual_code(string agency, string name, string code, string message)
        {
            SeedAgencies();

            // Each case fails on one point: Rev 100 already exists (on A1, though the request
            // names A2), code 100 exists, agency ZZ is unknown, and MANUAL mode needs a code.
            Fails(await _host.Send("CreateRevenueCommand", new { AgencyCode = agency, RevenueName = name, Mode = "MANUAL", RevenueCode = code }), message);
            // The six seeded revenues are still six, so no failed request added a row.
            Assert.Equal(6, _host.Db.CollectionRevenues.Count());
        }

        [Fact]
        public async Task CreateRevenue_with_a_destination_agency_moves_an_existing_code_or_adds_a_new_one()
        {
            SeedAgencies();

            // Code 100 exists, so naming a destination moves it from A1 to A2 without needing a
            // name. N-1 is new, so it is created under A4. QQ is no agency and fails.
            var moved = await _host.Send("CreateRevenueCommand", new { DestinationAgencyCode = "A2", RevenueCode = "100" });
            var added = await _host.Send("CreateRevenueCommand", new { DestinationAgencyCode = "A4", RevenueCode = "N-1", RevenueName = "Levy" });
            Fails(await _host.Send("CreateRevenueCommand", new { DestinationAgencyCode = "QQ", RevenueCode = "N-2", RevenueName = "Toll" }), "This Destination Agency Code 'QQ' does not exist");

            Assert.Equal(("100", "N-1"), (moved.GetProperty("message").GetString(), added.GetProperty("message").GetString()));
            Assert.Equal(2, _host.Db.CollectionRevenues.Single(x => x.RevenueCode == "100").AgencyId);
            Assert.Equal(4, _host.Db.CollectionRevenues.Single(x => x.RevenueCode == "N-1").AgencyId);
            // Six seeded plus N-1 gives seven, since moving 100 adds no row.
            Assert.Equal(7, _host.Db.CollectionRevenues.Count());
        }
    }
}
