using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Entities
{
    /// <summary>
    /// A collection (payment order) of the online collection system.
    /// </summary>
    [Table("Collections")]
    public class Collection
    {
        [Key]
        public int Id { get; set; }
        public decimal Amount { get; set; }
        public string PaymentReference { get; set; }
        public string TaxPayerId { get; set; }
        public string TaxPayerName { get; set; }
        public string TaxPayerTIN { get; set; }
        public string TaxPayerAddress { get; set; }
        public string TaxPayerEmailAddress { get; set; }
        public string TaxPayerPhoneNo { get; set; }
        public string RevenueHeadCode { get; set; }
        public string RevenueSubHeadCode { get; set; }
        public string CollectionReference { get; set; }
        public string PaymentOrderReference { get; set; }
        public DateTime CollectionDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public string CollectionStatus { get; set; }
        public string Description { get; set; }
        public int LoadById { get; set; }
        public string CollectionModeCode { get; set; }
        public string CollectionTypeCode { get; set; }
        public int Quantity { get; set; }
        public int CollectionChannelId { get; set; }
        public string PaymentStatus { get; set; }
        public string ReceiptNumber { get; set; }
    }

    /// <summary>
    /// A revenue head of the online collection system.
    /// </summary>
    [Table("RevenueHead")]
    public class RevenueHead
    {
        [Key]
        public string RevenueHeadCode { get; set; }
        public string RevenueHeadName { get; set; }
    }

    /// <summary>
    /// A revenue sub-head of the online collection system.
    /// </summary>
    [Table("RevenueSubHead")]
    public class RevenueSubHead
    {
        [Key]
        public string RevenueSubHeadCodeCode { get; set; }
        public string RevenueSubHeadName { get; set; }
    }

    /// <summary>
    /// A collection type with its revenues (a view in the original database, a table here).
    /// </summary>
    [Table("VWCollectionTypesWithRevenues")]
    public class VWCollectionTypesWithRevenue
    {
        [Key]
        public string CollectionTypeCode { get; set; }
        public string CollectionTypeName { get; set; }
    }
}
