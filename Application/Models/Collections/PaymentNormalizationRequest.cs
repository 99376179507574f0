/*
 * Request model for a payment normalization together with its approval fields. PaymentAmount, the
 * three dates, IsApproved, PayerType and TransactionId are non-nullable value types. When unset
 * they read as 0, DateTime.MinValue, false and Guid.Empty rather than null.
 */
using System;

namespace Application.Models.Collections
{
    public class PaymentNormalizationRequest
    {
        public string? PayerUtin { get; set; }
        public string? PayerName { get; set; }
        public decimal PaymentAmount { get; set; }
        public string? PaymentName { get; set; }
        public DateTime PaymentDate { get; set; }
        public string? RevenueName { get; set; }
        public string? RequestedBy { get; set; }
        public DateTime RequestedDate { get; set; }
        public bool IsApproved { get; set; }
        public string? IsApprovedBy { get; set; }
        public int PayerType { get; set; }
        public string? ApprovedBy { get; set; }
        public DateTime ApprovedDate { get; set; }
        public Guid TransactionId { get; set; }
    }
}
