// Stand-in for the outside HTTP services the program calls: VIS (vehicle inspection), the VIS job
// service, AutoReg (road-taxes pushes, invoice lookup, payment notification), the assessment
// repository, PayValue, payment normalization and the Remita billing gateway. Every answer is
// computed from the request and from what this stand-in keeps in memory.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace OutsideServices
{
    public static class OutsideServicesApp
    {
        // Route prefixes: the program's AppSettings base URLs are http://127.0.0.1:5081 plus these.
        public const string VisPrefix = "/vis";
        public const string VisJobsPrefix = "/vis-jobs";
        public const string AutoRegPrefix = "/autoreg";
        public const string AssessmentPrefix = "/assessment";
        public const string PayValuePrefix = "/payvalue";
        public const string NormalizationPrefix = "/normalization";
        public const string RemitaPrefix = "/remita";

        // The same values as Infrastructure.Shared.Helpers.AppConstants.
        private const string VISServiceMethod = "/api/vis/post-transaction";
        private const string VisPushAutoRegRoadWorthinessBackLogMethod = "/backlog";
        private const string VisPushAutoRegSingleRoadWorthinessMethod = "/single";
        private const string PushAutoRegTransactionToRoadTaxesTableMethod = "/api/roadtaxes/push";
        private const string PushAutoRegTransactionToRoadTaxesTableBackLogMethod = "/api/roadtaxes/push-backlog";
        private const string AutoRegInvoiceMethod = "/api/invoice";
        private const string AutoRegPaymentNotificationMethod = "/api/payment-notification/";
        private const string UnSpecifyAgencyPaymentAssNormalizationMethod = "/api/normalization/unspecified-agency";
        private const string ProcessInvoicePaymentInAssessmentRepoMethod = "/api/normalization/invoice-payment";
        private const string ProcessPaymentAssessmentNormalizationMethod = "/api/normalization/payment";
        private const string PostPaymentInPaymentNormalizationMethod = "/api/payment-normalization/post";

        /// <summary>
        /// Builds the stand-in on the --urls address (default http://127.0.0.1:5081); the VIS bearer
        /// secret is --VISBearer (default "local-vis-bearer").
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5081");
            }
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            var visBearerHash = Sha512Hex((app.Configuration["VISBearer"] ?? "local-vis-bearer").Trim());
            var state = new State();

            // VIS: bearer = SHA-512 hex of VISBearer; a ReferenceNumber is accepted once.
            app.MapPost(VisPrefix + VISServiceMethod, (HttpRequest http, VisTransaction body) =>
            {
                var auth = http.Headers.Authorization.ToString();
                if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !string.Equals(auth.Substring(7).Trim(), visBearerHash, StringComparison.OrdinalIgnoreCase))
                {
                    return Results.Json(new { status = false, message = "Unauthorized" }, statusCode: 401);
                }
                if (string.IsNullOrWhiteSpace(body?.ReferenceNumber))
                {
                    return Results.Json(new { status = false, message = "ReferenceNumber is required" });
                }
                if (!state.VisPosted.TryAdd(body.ReferenceNumber.Trim(), DateTime.Now))
                {
                    return Results.Json(new { status = false, message = "Transaction already Posted" });
                }
                return Results.Json(new { status = true, message = $"Transaction {body.ReferenceNumber.Trim()} Posted Successfully" });
            });

            // VIS job service: pushes of AutoReg road worthiness transactions to VIS.
            app.MapPost(VisJobsPrefix, (TimeOutRequest body) => RunJob(ref state.VisPushRuns, body, "Push of AutoReg road worthiness transactions to VIS", "vis-push"));
            app.MapPost(VisJobsPrefix + VisPushAutoRegRoadWorthinessBackLogMethod, (TimeOutRequest body) => RunJob(ref state.VisBacklogRuns, body, "Push of AutoReg road worthiness backlog to VIS", "vis-backlog"));
            app.MapGet(VisJobsPrefix + VisPushAutoRegSingleRoadWorthinessMethod + "/{transactionRefNo?}", (string transactionRefNo) =>
            {
                if (string.IsNullOrWhiteSpace(transactionRefNo))
                {
                    return Reply(false, "Transaction Ref. No. is required", null);
                }
                if (!state.VisPosted.TryAdd(transactionRefNo.Trim(), DateTime.Now))
                {
                    return Reply(false, "Transaction already Posted", transactionRefNo.Trim());
                }
                return Reply(true, $"Transaction {transactionRefNo.Trim()} pushed to VIS", transactionRefNo.Trim());
            });

            // AutoReg: road-taxes pushes, invoice lookup, payment notification.
            app.MapPost(AutoRegPrefix + PushAutoRegTransactionToRoadTaxesTableMethod, (TimeOutRequest body) => RunJob(ref state.RoadTaxesRuns, body, "Push of AutoReg transactions to the road taxes table", "roadtaxes-push"));
            app.MapPost(AutoRegPrefix + PushAutoRegTransactionToRoadTaxesTableBackLogMethod, (TimeOutRequest body) => RunJob(ref state.RoadTaxesBacklogRuns, body, "Push of AutoReg backlog to the road taxes table", "roadtaxes-backlog"));

            // Test-only: puts in the invoice that AutoReg knows (CustomerVerification members plus InvoiceNo, optional StateCode).
            app.MapPost(AutoRegPrefix + "/test/invoices", (JsonObject body) =>
            {
                var invoiceNo = Text(body, "InvoiceNo");
                if (string.IsNullOrWhiteSpace(invoiceNo))
                {
                    return Results.Json(new { Status = false, StatusMessage = "InvoiceNo is required" }, statusCode: 400);
                }
                var details = Member(body, "TransactionDetails") as JsonArray;
                if (details == null)
                {
                    details = new JsonArray();
                    Set(body, "TransactionDetails", details);
                }
                SetDefault(body, "TransactionDetailsCount", details.Count);
                SetDefault(body, "Status", true);
                SetDefault(body, "StatusMessage", $"Invoice {invoiceNo.Trim()} verified");
                SetDefault(body, "TransactionRefNo", invoiceNo.Trim());
                state.Invoices[invoiceNo.Trim()] = body;
                return Results.Json(body);
            });

            app.MapGet(AutoRegPrefix + AutoRegInvoiceMethod + "/{invoiceNo}/{stateCode?}", (string invoiceNo, string stateCode) =>
            {
                if (string.IsNullOrWhiteSpace(stateCode))
                {
                    return Results.Json(new { Status = false, StatusMessage = "State code is required" }, statusCode: 400);
                }
                if (!state.Invoices.TryGetValue(invoiceNo.Trim(), out var invoice) || (Text(invoice, "StateCode") is string code && code != "" && code != stateCode))
                {
                    return Results.Json(new { Status = false, StatusMessage = $"Invoice {invoiceNo.Trim()} not found for state {stateCode}" }, statusCode: 404);
                }
                return Results.Json(new JsonObject { ["customerVerification"] = invoice.DeepClone() });
            });

            // Notification of a paid invoice: statusCode "0" accepted, "1" refused.
            app.MapPost(AutoRegPrefix + AutoRegPaymentNotificationMethod + "{merchantCode?}", (string merchantCode, PaymentNotification body) =>
            {
                var customerId = body?.Customer_id?.Trim();
                string refusal = null;
                if (string.IsNullOrWhiteSpace(merchantCode))
                {
                    refusal = "Merchant code is required";
                }
                else if (string.IsNullOrEmpty(customerId))
                {
                    refusal = "Customer id is required";
                }
                else if (!state.Invoices.ContainsKey(customerId))
                {
                    refusal = $"Invoice {customerId} not found";
                }
                else if (!decimal.TryParse(body.Total, NumberStyles.Number, CultureInfo.InvariantCulture, out var total) || total <= 0)
                {
                    refusal = $"Invalid total {body.Total} for {customerId}";
                }
                else if (!string.Equals(body.Hash, Sha512Hex($"{body.Customer_id}{body.PassKey?.Trim()}{body.Total}"), StringComparison.OrdinalIgnoreCase))
                {
                    refusal = $"Invalid hash for {customerId}";
                }
                else if (!state.Notified.TryAdd(customerId, body.Total))
                {
                    refusal = $"Payment already notified for {customerId}";
                }
                if (refusal != null)
                {
                    return Results.Json(new { statusCode = "1", message = refusal });
                }
                return Results.Json(new { statusCode = "0", message = $"Payment of {body.Total} for {customerId} dated {body.Date} from {body.Source} received" });
            });

            // Assessment repository and PayValue: each payment reference is applied once.
            app.MapPost(AssessmentPrefix + UnSpecifyAgencyPaymentAssNormalizationMethod, (NormalizedPaymentRequest body) => Normalize(state.UnspecifiedAgency, body, true));
            app.MapPost(AssessmentPrefix + ProcessInvoicePaymentInAssessmentRepoMethod, (NormalizedPaymentRequest body) => Normalize(state.InvoicePayments, body, false));
            app.MapPost(PayValuePrefix + ProcessPaymentAssessmentNormalizationMethod, (NormalizedPaymentRequest body) => Normalize(state.PayValue, body, false));

            // Payment normalization: each TransactionId is recorded once.
            app.MapPost(NormalizationPrefix + PostPaymentInPaymentNormalizationMethod, (PaymentNormalizationRequest body) =>
            {
                if (body == null || body.TransactionId == Guid.Empty)
                {
                    return Reply(false, "TransactionId is required", null);
                }
                if (body.PaymentAmount <= 0)
                {
                    return Reply(false, $"Payment amount must be greater than zero for {body.TransactionId}", null);
                }
                if (!state.Normalizations.TryAdd(body.TransactionId, body.PaymentAmount))
                {
                    return Reply(false, $"Payment normalization request {body.TransactionId} already exists", null);
                }
                return Reply(true, $"Payment normalization request {body.TransactionId} of {body.PaymentAmount} for {body.PayerName} recorded", body.TransactionId.ToString());
            });

            // Remita: every reference is pending until a test marks it paid.
            app.MapGet(RemitaPrefix + "/{refNo?}", (string refNo) =>
            {
                if (string.IsNullOrWhiteSpace(refNo))
                {
                    return Results.Json(new { status = "Failed", responseDescription = "Payment reference is required" }, statusCode: 400);
                }
                var key = refNo.Trim();
                if (state.RemitaPaid.TryGetValue(key, out var paid))
                {
                    return Results.Json(paid);
                }
                var billedOn = state.RemitaBilled.GetOrAdd(key, DateTime.Now);
                return Results.Json(RemitaReply(key, null, null, null, null, billedOn, key, "Pending", null, "Transaction Pending", null));
            });

            // Test-only: marks a reference paid (amount required; paymentDate, paymentMethod, merchantId, merchantPaymentReference optional).
            app.MapPost(RemitaPrefix + "/test/paid/{refNo}", (string refNo, RemitaPayment body) =>
            {
                var key = refNo.Trim();
                if (body?.amount == null || body.amount <= 0)
                {
                    return Results.Json(new { status = "Failed", responseDescription = "amount must be greater than zero" }, statusCode: 400);
                }
                var n = Interlocked.Increment(ref state.RemitaPayments);
                var reply = RemitaReply(key, body.amount, body.merchantId, body.paymentMethod ?? "CARD", (100000000000 + n).ToString(CultureInfo.InvariantCulture),
                    body.paymentDate ?? DateTime.Now, body.merchantPaymentReference ?? key, "Approved", (100000 + n).ToString(CultureInfo.InvariantCulture), "Approved", Guid.NewGuid().ToString("N"));
                if (!state.RemitaPaid.TryAdd(key, reply))
                {
                    return Results.Json(new { status = "Failed", responseDescription = $"Payment reference {key} is already paid" }, statusCode: 409);
                }
                return Results.Json(reply);
            });

            // Test-only: what each stand-in has received so far.
            app.MapGet("/test/state", () => Results.Json(new
            {
                VisPosted = state.VisPosted.Keys.OrderBy(k => k).ToArray(),
                state.VisPushRuns,
                state.VisBacklogRuns,
                state.RoadTaxesRuns,
                state.RoadTaxesBacklogRuns,
                Invoices = state.Invoices.Keys.OrderBy(k => k).ToArray(),
                Notified = state.Notified.Keys.OrderBy(k => k).ToArray(),
                UnspecifiedAgency = state.UnspecifiedAgency.Keys.OrderBy(k => k).ToArray(),
                InvoicePayments = state.InvoicePayments.Keys.OrderBy(k => k).ToArray(),
                PayValue = state.PayValue.Keys.OrderBy(k => k).ToArray(),
                Normalizations = state.Normalizations.Keys.OrderBy(k => k).ToArray(),
                RemitaPaid = state.RemitaPaid.Keys.OrderBy(k => k).ToArray(),
            }));

            return app;
        }

        private static IResult Reply(bool succeeded, string message, object data)
        {
            return Results.Json(new { Succeeded = succeeded, Message = message, Data = data });
        }

        private static IResult RunJob(ref int runs, TimeOutRequest body, string what, string runPrefix)
        {
            if (body == null || body.TimeOut <= 0)
            {
                return Reply(false, $"{what} refused: TimeOut must be greater than zero", null);
            }
            var run = Interlocked.Increment(ref runs);
            return Reply(true, $"{what} done (run {run}, time-out {body.TimeOut} ms)", $"{runPrefix}-{run}");
        }

        private static IResult Normalize(ConcurrentDictionary<string, NormalizedPaymentRequest> applied, NormalizedPaymentRequest body, bool normalizedData)
        {
            var paymentRef = body?.PaymentRefNumber?.Trim();
            if (string.IsNullOrEmpty(paymentRef))
            {
                return Reply(false, "Payment Ref. No. is required", null);
            }
            if (string.IsNullOrWhiteSpace(body.InvoiceNo))
            {
                return Reply(false, $"Invoice No. is required for Payment Ref. No. {paymentRef}", null);
            }
            if (body.AmountPaid == null || body.AmountPaid <= 0)
            {
                return Reply(false, $"Amount paid must be greater than zero for Payment Ref. No. {paymentRef}", null);
            }
            if (!applied.TryAdd(paymentRef, body))
            {
                return Reply(false, $"Payment Ref. No. {paymentRef} already processed", null);
            }
            var message = $"Payment Ref. No. {paymentRef} of {body.AmountPaid} applied to Invoice No. {body.InvoiceNo.Trim()}";
            if (normalizedData)
            {
                return Reply(true, message, new { body.InvoiceNo, body.PaymentRefNumber, body.AmountPaid, body.RevenueCode, body.PayerUtin, body.PaymentProvider, body.PaymentChannel, NormalizedOn = DateTime.Now });
            }
            return Reply(true, message, paymentRef);
        }

        // Member names are the RemitaApiResponse members that EntityManagerAsync.AddRemitaCollection reads.
        private static JsonObject RemitaReply(string rrr, decimal? amount, string merchantId, string paymentMethod, string retrievalReferenceNumber, DateTime settlementDate,
            string merchantPaymentReference, string status, string authorizationCode, string responseDescription, string transactionId)
        {
            return new JsonObject
            {
                ["amount"] = amount,
                ["merchantId"] = merchantId,
                ["paymentMethod"] = paymentMethod,
                ["retrievalReferenceNumber"] = retrievalReferenceNumber,
                ["settlementDate"] = settlementDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["merchantPaymentReference"] = merchantPaymentReference,
                ["rrr"] = rrr,
                ["status"] = status,
                ["authorization_code"] = authorizationCode,
                ["responseDescription"] = responseDescription,
                ["TransactionId"] = transactionId,
            };
        }

        private static string Sha512Hex(string text)
        {
            return Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static JsonNode Member(JsonObject o, string name)
        {
            return o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static string Text(JsonObject o, string name)
        {
            return Member(o, name) is JsonValue v ? v.ToString() : null;
        }

        private static void Set(JsonObject o, string name, JsonNode value)
        {
            var key = o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Key ?? name;
            o[key] = value;
        }

        private static void SetDefault(JsonObject o, string name, JsonNode value)
        {
            if (Member(o, name) == null)
            {
                Set(o, name, value);
            }
        }

        private class State
        {
            public ConcurrentDictionary<string, DateTime> VisPosted = new ConcurrentDictionary<string, DateTime>();
            public int VisPushRuns;
            public int VisBacklogRuns;
            public int RoadTaxesRuns;
            public int RoadTaxesBacklogRuns;
            public ConcurrentDictionary<string, JsonObject> Invoices = new ConcurrentDictionary<string, JsonObject>();
            public ConcurrentDictionary<string, string> Notified = new ConcurrentDictionary<string, string>();
            public ConcurrentDictionary<string, NormalizedPaymentRequest> UnspecifiedAgency = new ConcurrentDictionary<string, NormalizedPaymentRequest>();
            public ConcurrentDictionary<string, NormalizedPaymentRequest> InvoicePayments = new ConcurrentDictionary<string, NormalizedPaymentRequest>();
            public ConcurrentDictionary<string, NormalizedPaymentRequest> PayValue = new ConcurrentDictionary<string, NormalizedPaymentRequest>();
            public ConcurrentDictionary<Guid, decimal> Normalizations = new ConcurrentDictionary<Guid, decimal>();
            public ConcurrentDictionary<string, DateTime> RemitaBilled = new ConcurrentDictionary<string, DateTime>();
            public ConcurrentDictionary<string, JsonObject> RemitaPaid = new ConcurrentDictionary<string, JsonObject>();
            public int RemitaPayments;
        }

        public class TimeOutRequest
        {
            public int TimeOut { get; set; }
        }

        public class VisTransaction
        {
            public string ReferenceNumber { get; set; }
        }

        public class PaymentNotification
        {
            public string Total { get; set; }
            public string Date { get; set; }
            public string Source { get; set; }
            public string Customer_id { get; set; }
            public string Hash { get; set; }
            public string PassKey { get; set; }
        }

        public class NormalizedPaymentRequest
        {
            public string InvoiceNo { get; set; }
            public decimal? AmountPaid { get; set; }
            public string RevenueCode { get; set; }
            public string PaymentRefNumber { get; set; }
            public string PayerUtin { get; set; }
            public string PaymentProvider { get; set; }
            public string PaymentChannel { get; set; }
        }

        public class PaymentNormalizationRequest
        {
            public Guid TransactionId { get; set; }
            public decimal PaymentAmount { get; set; }
            public string PayerName { get; set; }
        }

        public class RemitaPayment
        {
            public decimal? amount { get; set; }
            public DateTime? paymentDate { get; set; }
            public string paymentMethod { get; set; }
            public string merchantId { get; set; }
            public string merchantPaymentReference { get; set; }
        }
    }
}
