/*
 * Plain data shapes for a road tax payment notification, with every value held as a nullable
 * string, including totals and amounts. A RoadTaxesPaymentNotification carries totals, source,
 * customer and hash fields, an optional list of ServicesDetails line items, and category fields.
 * Each ServicesDetails holds one item's amount, description, and item and category identifiers and
 * names.
 */
using System.Collections.Generic;

namespace Application.Models.AutoRegPaymentNotification
{
    public class RoadTaxesPaymentNotification
    {
        public string? Total { get; set; }
        public string? Date { get; set; }
        public string? Source { get; set; }
        public string? Customer_id { get; set; }
        public string? Hash { get; set; }
        public string? PassKey { get; set; }
        /// <summary>
        /// Nullable, so readers must handle a missing list as well as an empty one before
        /// iterating.
        /// </summary>
        public List<ServicesDetails>? ServicesDetails { get; set; }
        /// <summary>
        /// Category fields, set when the notification describes one of a customer's pending road
        /// tax payment categories; amounts are carried as text.
        /// </summary>
        public string? Amount { get; set; }
        public string? ConvenienceFee { get; set; }
        public string? Title_en { get; set; }
        public string? Title_ar { get; set; }
        public string? CategoryPaymentCode { get; set; }
        public string? TotalAmountWithVat { get; set; }
        public string? VatAmount { get; set; }
        public string? CriteriaId { get; set; }
        public string? BankName { get; set; }
        public string? categoryItem { get; set; }
        public string? revenueCode { get; set; }
    }

    public class ServicesDetails
    {
        public string? Amount { get; set; }
        public string? Description { get; set; }
        public string? Item_id { get; set; }
        public string? Item { get; set; }
        public string? Category_id { get; set; }
        public string? Category { get; set; }
    }
}
