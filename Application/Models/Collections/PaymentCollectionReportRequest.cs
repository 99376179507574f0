/*
 * Request model for a payment collection report entry, carrying payer, payment, receipt, bank and
 * cheque details plus revenue, agency and currency codes. The nullable optional strings start as
 * string.Empty, so an unset field reads as "" rather than null unless something assigns null
 * explicitly. ColProviderCode, ChannelCode, PaymentRefNumber, RevenueCode, AgencyCode and
 * CurrencyCode are declared non-nullable but have no initializer, so they stay null until set. The
 * dates are nullable value types, so an absent date is null rather than DateTime.MinValue.
 */
using System;

namespace Application.Models.Collections
{
    public class PaymentCollectionReportRequest
    {
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string? PayerName { get; set; } = string.Empty;
        public string? PayerAddress { get; set; } = string.Empty;
        public string PaymentRefNumber { get; set; }
        public string? DepositSlipNumber { get; set; } = string.Empty;
        public string? TelephoneNumber { get; set; } = string.Empty;
        public DateTime? PaymentDate { get; set; }
        /// <summary>
        /// As a decimal?, an amount of 0 stays distinct from no amount being given at all.
        /// </summary>
        public decimal? AmountPaid { get; set; }
        public string? PaymentMethodCode { get; set; } = string.Empty;
        public string? PaymentValueStatusCode { get; set; } = string.Empty;
        public string? ValueStatus { get; set; } = string.Empty;
        public DateTime? ReceiptDate { get; set; }
        public string? ReceiptNo { get; set; } = string.Empty;
        public string? IcmaReceipt { get; set; } = string.Empty;
        public string? BankCode { get; set; } = string.Empty;
        public string? BranchCode { get; set; } = string.Empty;
        public string? ChequeNumber { get; set; } = string.Empty;
        public string? ChequeBankCode { get; set; } = string.Empty;
        public string? ChequeBankName { get; set; } = string.Empty;
        public DateTime? ValueDate { get; set; }
        public string? PostedBy { get; set; } = string.Empty;
        public string RevenueCode { get; set; }
        public string AgencyCode { get; set; }
        public string CurrencyCode { get; set; }
        public string? TransactionReference { get; set; } = string.Empty;
        public string? AssessmentNo { get; set; } = string.Empty;
        public string? ControlNumber { get; set; } = string.Empty;
        public string? PaymentPeriod { get; set; } = string.Empty;
        public string? PayerUtin { get; set; } = string.Empty;
        public string? PlatformCode { get; set; } = string.Empty;
        public string? DratetraReceipt { get; set; } = string.Empty;
    }
}
