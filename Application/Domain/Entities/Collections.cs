/*
 * Maps the payment tables to entities: the main payment row, a copy taken before modification,
 * split shares, normalisation records, references partners have pulled, name words to ignore, and
 * a row of a second revenue database. The tables relate through the PaymentRefNumber string rather
 * than through declared keys or navigation properties, and split children reach their parent
 * through ParentPaymentRefNumber. Three tables sit in the Collection schema and the rest use the
 * default schema. Nullability differs between otherwise matching columns, so copying values from
 * CollectionReport into the other entities needs care with nulls.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Entities
{
    /// <summary>
    /// One payment received for the merchant. PaymentBalance is computed by the database as the
    /// amount less AmountUsed.
    /// </summary>
    [Table("CollectionReport", Schema = "Collection")]
    public class CollectionReport
    {
        [Key]
        public int Id { get; set; }
        public string MerchantCode { get; set; }
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// PaymentDate is non-nullable, while ValueDate, ReceiptDate and the other receipt dates
        /// are nullable and stay null until set.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Nullable here but non-nullable on CollectionReportModification and
        /// CollectionSplittedReport, so copying it across needs .Value, which throws on null, or an
        /// explicit default.
        /// </summary>
        public decimal? Amount { get; set; }
        public string PayerName { get; set; }
        public string PayerID { get; set; }
        public string PayerAddress { get; set; }
        public string DepositSlipNumber { get; set; }
        public string TelephoneNumber { get; set; }
        public string PaymentMethodCode { get; set; }
        public string PaymentValueStatusCode { get; set; }
        public string ValueStatus { get; set; }
        public DateTime? ValueDate { get; set; }
        /// <summary>
        /// ReceiptNo, IcmaReceipt and DratetraReceipt each have their own date column, so each
        /// receipt can be stamped at a different time.
        /// </summary>
        public string ReceiptNo { get; set; }
        public DateTime? ReceiptDate { get; set; }
        public string IcmaReceipt { get; set; }
        public DateTime? IcmaReceiptDate { get; set; }
        public string DratetraReceipt { get; set; }
        public DateTime? DratetraReceiptDate { get; set; }
        /// <summary>
        /// RevenueId and AgencyId are nullable here yet plain int on CollectionReportModification,
        /// where a null would have to become a value such as 0.
        /// </summary>
        public int? RevenueId { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public int? AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public int? BranchId { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string ChequeNumber { get; set; }
        public string ChequeBankCode { get; set; }
        public string ChequeBankName { get; set; }
        public string PostedBy { get; set; }
        /// <summary>
        /// Non-nullable, so an entity built without it carries DateTime.MinValue.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// IsReversed is paired with a nullable ReversedDate and a nullable ReversalId, and nothing
        /// in the type keeps the three consistent.
        /// </summary>
        public bool IsReversed { get; set; }
        public DateTime? ReversedDate { get; set; }
        public int? ReversalId { get; set; }
        public string TransactionReference { get; set; }
        public string AssessmentNo { get; set; }
        public string ControlNumber { get; set; }
        public string PaymentPeriod { get; set; }
        public string Exception { get; set; }
        public bool IsModified { get; set; }
        /// <summary>
        /// IsUsed and IsSplitted are three-state, so test them with == true to have null count as
        /// not set.
        /// </summary>
        public bool? IsUsed { get; set; }
        public bool? IsSplitted { get; set; }
        public string PayerUtin { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? NormalisedDate { get; set; }
        public int? UserId { get; set; }
        public string PlatformCode { get; set; }
        /// <summary>
        /// A nullable column of its own, apart from the database-computed PaymentBalance below.
        /// </summary>
        public decimal? Balance { get; set; }
        public string StateCode { get; set; }
        public bool IsPaymentPeriodSplitted { get; set; }
        public bool IsPushedToPlatformOwner { get; set; }
        public string FinalUTIN { get; set; }
        public string CurrencyCode { get; set; }
        public bool IsDateExtended { get; set; }
        /// <summary>
        /// Non-nullable and 0 on a new entity. With an Amount of 10,000 and AmountUsed of 2,500,
        /// the database computes PaymentBalance as 7,500.
        /// </summary>
        public decimal AmountUsed { get; set; }
        public decimal? PaymentBalance { get; set; }
        public bool IsDownloadedToPDMS { get; set; }
        public bool IsPushedToPayersLedger { get; set; }
        /// <summary>
        /// Paired with SentToRoadTaxesTblOn, which stays null until a time is recorded.
        /// </summary>
        public bool SentToRoadTaxesTbl { get; set; }
        public DateTime? SentToRoadTaxesTblOn { get; set; }
        public bool? isRepositoryUpdate { get; set; }
    }

    /// <summary>
    /// Copy of a payment as it was before its payer or revenue details were modified.
    /// </summary>
    [Table("CollectionReportModification", Schema = "Collection")]
    public class CollectionReportModification
    {
        /// <summary>
        /// Holds a subset of CollectionReport's columns: fields such as PayerUtin, PaymentPeriod,
        /// AssessmentNo and ReceiptDate have no column here, so this copy does not preserve them.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string MerchantCode { get; set; }
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string PaymentRefNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public string PayerName { get; set; }
        public string PayerID { get; set; }
        public string PayerAddress { get; set; }
        public string DepositSlipNumber { get; set; }
        public string TelephoneNumber { get; set; }
        public string PaymentMethodCode { get; set; }
        public string PaymentValueStatusCode { get; set; }
        public string ValueStatus { get; set; }
        public DateTime? ValueDate { get; set; }
        public string ReceiptNo { get; set; }
        public string IcmaReceipt { get; set; }
        public DateTime? IcmaReceiptDate { get; set; }
        public int RevenueId { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public int AgencyId { get; set; }
        public string AgencyName { get; set; }
        public string AgencyCode { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public int? BranchId { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string ChequeNumber { get; set; }
        public string ChequeBankCode { get; set; }
        public string ChequeBankName { get; set; }
        public string PostedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsReversed { get; set; }
        public DateTime? ReversedDate { get; set; }
        public string TransactionReference { get; set; }
    }

    /// <summary>
    /// A split payment: the parent's copy (no ParentPaymentRefNumber) and one row per child share.
    /// </summary>
    [Table("CollectionSplittedReport", Schema = "Collection")]
    public class CollectionSplittedReport
    {
        /// <summary>
        /// Has no IsUsed, AmountUsed or balance columns, so usage of a share is not tracked in this
        /// table.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// For a parent whose PaymentRefNumber is P, its children are the rows whose
        /// ParentPaymentRefNumber equals P; no index or uniqueness is declared on either column.
        /// </summary>
        public string ParentPaymentRefNumber { get; set; }
        public string MerchantCode { get; set; }
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Non-nullable. A parent's Amount and its children's Amounts sit on separate rows, and
        /// nothing here requires the children to add up to the parent.
        /// </summary>
        public decimal Amount { get; set; }
        public string PayerName { get; set; }
        public string PayerID { get; set; }
        public string PayerUtin { get; set; }
        public string PayerAddress { get; set; }
        public string DepositSlipNumber { get; set; }
        public string TelephoneNumber { get; set; }
        public string PaymentMethodCode { get; set; }
        public string PaymentValueStatusCode { get; set; }
        public string ValueStatus { get; set; }
        public DateTime? ValueDate { get; set; }
        public string ReceiptNo { get; set; }
        public DateTime? ReceiptDate { get; set; }
        public string IcmaReceipt { get; set; }
        public DateTime? IcmaReceiptDate { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string ChequeNumber { get; set; }
        public string ChequeBankCode { get; set; }
        public string ChequeBankName { get; set; }
        public string PostedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsReversed { get; set; }
        public DateTime? ReversedDate { get; set; }
        public int? ReversalId { get; set; }
        public string TransactionReference { get; set; }
        public string AssessmentNo { get; set; }
        public string ControlNumber { get; set; }
        public string PaymentPeriod { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? NormalisedDate { get; set; }
        public string PlatformCode { get; set; }
        public string CurrencyCode { get; set; }
        public DateTime? SplittedOn { get; set; }
        public string SplittedBy { get; set; }
        /// <summary>
        /// A plain bool, so a new share row reads false until something sets it.
        /// </summary>
        public bool SentToCollectionReport { get; set; }
    }

    /// <summary>
    /// Record of a payment linked (normalised) to a payer.
    /// </summary>
    [Table("CollectionReportNormalisations")]
    public class CollectionReportNormalisation
    {
        /// <summary>
        /// No uniqueness is declared on PaymentRefNumber, so one payment can gather several
        /// normalisation rows. Its payer fields mirror the same-named columns of CollectionReport.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string PaymentRefNumber { get; set; }
        public string PayerName { get; set; }
        /// <summary>
        /// PayerUtin and FinalUTIN are separate columns, as on CollectionReport, so each can be set
        /// independently.
        /// </summary>
        public string PayerUtin { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? NormalisedDate { get; set; }
        public string PlatformCode { get; set; }
        public int? UserId { get; set; }
        public string FinalUTIN { get; set; }
    }

    /// <summary>
    /// A payment reference that an external partner has already pulled.
    /// </summary>
    [Table("TransactionsPulledDetail")]
    public class TransactionsPulledDetail
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// No key covers PartnerCode together with PaymentRefNumber, so the same reference pulled
        /// twice by one partner can produce two rows.
        /// </summary>
        public string PartnerCode { get; set; }
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// Non-nullable, so each pulled row must carry a payment date.
        /// </summary>
        public DateTime PaymentDate { get; set; }
    }

    /// <summary>
    /// A word ignored when payer names are compared.
    /// </summary>
    [Table("BlacklistedWord")]
    public class BlacklistedWord
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// One word per row, identified by the surrogate Id; nothing prevents the same word
        /// appearing twice.
        /// </summary>
        public string BlackWord { get; set; }
    }

    /// <summary>
    /// A payment row in the revenue (destination receipt) database.
    /// </summary>
    [Table("tblCollectionReport")]
    public class tblCollectionReport
    {
        /// <summary>
        /// Shaped differently from CollectionReport: it has no amount or payment date column, and
        /// it names payment method, channel and provider in text columns beside a ChannelCode.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string PaymentRefNumber { get; set; }
        public int? ApplicationID { get; set; }
        public string Status { get; set; }
        public string TownName { get; set; }
        public int? TownListID { get; set; }
        public DateTime? DateChequeReturned { get; set; }
        public int? ChequeBankCodeListID { get; set; }
        public string PaymentMethod { get; set; }
        public string Channel { get; set; }
        public string Provider { get; set; }
        public string PayerName { get; set; }
        public string PayerID { get; set; }
        public string PayerAddress { get; set; }
        public string RevenueCode { get; set; }
        public int? RevenueId { get; set; }
        public string RevenueName { get; set; }
        public string AgencyCode { get; set; }
        public int? AgencyId { get; set; }
        public string AgencyName { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BranchCode { get; set; }
        public int? BranchId { get; set; }
        public string BranchName { get; set; }
        public string ChannelCode { get; set; }
        /// <summary>
        /// DateUpdated is nullable, and CentralDownload and ReceiptDownloadStatus below are free
        /// text, so their allowed values come from whoever writes them.
        /// </summary>
        public DateTime? DateUpdated { get; set; }
        public string CentralDownload { get; set; }
        public string ReceiptDownloadStatus { get; set; }
    }
}
