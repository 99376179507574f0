using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Entities
{
    /// <summary>
    /// An agency (institution) that revenues are collected for.
    /// </summary>
    [Table("CollectionAgency", Schema = "Collection")]
    public class CollectionAgency
    {
        [Key]
        public int AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string ShortName { get; set; }
        public string MerchantCode { get; set; }
        public bool IsActive { get; set; }
        public bool IsBIR { get; set; }
        public bool isInternal { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// A revenue of an agency that can be paid, with the validations a payment to it needs.
    /// </summary>
    [Table("CollectionRevenue", Schema = "Collection")]
    public class CollectionRevenue
    {
        [Key]
        public int RevenueId { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public int AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public bool BillValidationRequired { get; set; }
        public bool PayerValidationRequired { get; set; }
        public bool ValidationIsOptional { get; set; }
        public bool IsActive { get; set; }
        public bool IsBIR { get; set; }
        public bool isInternal { get; set; }
        public decimal? MinimunAmount { get; set; }
        public decimal Amount { get; set; }
        public decimal ConvenienceFees { get; set; }
        public string CollectionRevenueCode { get; set; }
        public string CollectionFeesCode { get; set; }
        public string RevenueDescription { get; set; }
        public string RevenueCategory { get; set; }
        public string RevenueNameArabic { get; set; }
        public string PaymentCode { get; set; }
        public string PaymentIdDescription { get; set; }
        public string PaymentIdDescriptionArabic { get; set; }
        public string ItemCode { get; set; }
        public string BankName { get; set; }
        public string MerchantCode { get; set; }
        public int CriteriaId { get; set; }
        public int EnCommCode { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// A revenue code treated apart in online payments (PAYE, WHT, back duty).
    /// </summary>
    [Table("PaymentOnlineRevenueException")]
    public class PaymentOnlineRevenueException
    {
        [Key]
        public int Id { get; set; }
        public string RevenueCode { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// An agency hidden from the payment provider with this secret key.
    /// </summary>
    [Table("PaymentProviderAgencyException")]
    public class PaymentProviderAgencyException
    {
        [Key]
        public int Id { get; set; }
        public string SecretKey { get; set; }
        public string AgencyCode { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A merchant (platform) allowed to post payments.
    /// </summary>
    [Table("Merchant")]
    public class Merchant
    {
        [Key]
        public int Id { get; set; }
        public string MerchantCode { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A posting that failed merchant validation.
    /// </summary>
    [Table("PostedTransactionError")]
    public class PostedTransactionError
    {
        [Key]
        public int Id { get; set; }
        public string MerchantCode { get; set; }
        public string ExceptionMessage { get; set; }
        public bool PostDetails { get; set; }
        public DateTime PostedDate { get; set; }
    }
}
