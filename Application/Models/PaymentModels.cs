using System;
using System.Collections.Generic;

namespace Application.Models
{
    /// <summary>
    /// One payment as read by the verification queries; Dapper fills it by column name, so each
    /// property is named after the column it comes from.
    /// </summary>
    public class PaymentDetails
    {
        public string PayerName { get; set; }
        public string AssessmentNo { get; set; }
        public string PayerID { get; set; }
        public string PayerUtin { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? NormalisedDate { get; set; }
        public string PayerAddress { get; set; }
        public decimal? Amount { get; set; }
        public string PaymentPeriod { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string PaymentRefNumber { get; set; }
        public string IcmaReceipt { get; set; }
        public string ReceiptNo { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public string BranchName { get; set; }
        public string BranchCode { get; set; }
        public string PaymentMethodCode { get; set; }
        public string ChannelCode { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public decimal? PaymentBalance { get; set; }
        public int PaymentId { get; set; }
        public string Status { get; set; }
        public DateTime? AssessmentDate { get; set; }
    }

    /// <summary>
    /// Outcome of a receipt verification: one entry per submitted receipt, with counts and the
    /// total amount of the matching entries whose Amount is above zero.
    /// </summary>
    public class VerifyReceiptsDetailsResponse
    {
        public int TotalReceiptSentCount { get; set; }
        public int TotalValidReceiptCount { get; set; }
        public decimal? TotalValidAmount { get; set; }
        public List<ReceiptsDetails> receiptsDetails { get; set; }
    }

    /// <summary>
    /// One verified receipt; Message and IsValid tell whether the request matched the record.
    /// </summary>
    public class ReceiptsDetails
    {
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public decimal? Amount { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string PaymentRefNumber { get; set; }
        public string ReceiptNo { get; set; }
        public string BankName { get; set; }
        public string BranchName { get; set; }
        public string PaymentMethodName { get; set; }
        public string ChannelCode { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string Message { get; set; }
        public bool IsValid { get; set; }
    }
}
