using System.Collections.Generic;

namespace Application.Models.AutoRegPaymentNotification
{
    /// <summary>
    /// On-demand notification keyed by customer and payment reference.
    /// </summary>
    public class RoadTaxesPaymentNotificationOnDemand
    {
        public string? Source { get; set; }
        /// <summary>
        /// Double, unlike the decimal amounts in the collection models.
        /// </summary>
        public double? TotalAmount { get; set; }
        public string? CustomerId { get; set; }
        public string? PaymentRefNumber { get; set; }
        /// <summary>
        /// The customer's pending payment categories, one notification per category.
        /// </summary>
        public List<RoadTaxesPaymentNotification>? PaymentCategories { get; set; }
    }
}
