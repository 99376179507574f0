/*
 * Plain property bags that carry payment (collection) data between the revenue stores, the finance
 * procedure and outside callers, with no behaviour of their own. Some types wrap others.
 * PDMSCollectionReportDto and CollectionReportTaxSmartResponseDto pair a count with a list of
 * rows. PaymentsPulledDto wraps CollectionReportPulled rows. CollectionSearchResponseDto nests a
 * CollectionNormalisationDto and CollectionSplittedReportDto categories, and
 * CollectionReportNormDto nests that search result. No list or nested object is created by these
 * classes, so each stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using Domain.Entities;

namespace Application.Dtos
{
    /// <summary>
    /// A payment as listed for payer ledgers and read from the finance procedure; Dapper fills it
    /// by column name.
    /// </summary>
    public class CollectionReportDto
    {
        /// <summary>
        /// The same name recurs in most payment types of this file, so a value can be carried from
        /// one to another by name without any renaming.
        /// </summary>
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// Non-nullable, so an instance that is never given a date holds DateTime.MinValue rather
        /// than null; code that tests for "no date" has to compare against that value.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Nullable, so a missing amount stays null instead of reading as 0; sums over these rows
        /// must skip null or treat it as 0, since adding null to a decimal? gives null.
        /// </summary>
        public decimal? Amount { get; set; }
        public string PayerName { get; set; }
        public string PayerUtin { get; set; }
        public string PayerAddress { get; set; }
        public string ReceiptNo { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string BankName { get; set; }
        public string BranchName { get; set; }
        public string ChannelCode { get; set; }
        public string PostedBy { get; set; }
    }

    /// <summary>
    /// A collection report row; mapped to and from CollectionReport, so the names are the
    /// entity's.
    /// </summary>
    public class CollectionReportsDto
    {
        /// <summary>
        /// Named ColProviderCode here but ProviderCode in TblCollectionReportDto, so a copy that
        /// matches property names does not pair these two.
        /// </summary>
        public string MerchantCode { get; set; }
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// A non-nullable PaymentDate beside the nullable ValueDate, ReceiptDate and
        /// IcmaReceiptDate below; only the payment date is guaranteed to hold a real value.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        public decimal? Amount { get; set; }
        public string PayerName { get; set; }
        /// <summary>
        /// PayerID and PayerUtin are separate strings, and this class does not fill one from the
        /// other.
        /// </summary>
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
        /// <summary>
        /// The id, code and name of the revenue are three independent fields; nothing here keeps
        /// RevenueId in step with RevenueCode, and the same holds for the agency and branch groups
        /// below.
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
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// Nothing in this class ties IsReversed to ReversedDate or ReversalId, so IsReversed can
        /// be true while both of those are still null.
        /// </summary>
        public bool IsReversed { get; set; }
        public DateTime? ReversedDate { get; set; }
        public int? ReversalId { get; set; }
        public string TransactionReference { get; set; }
        public string AssessmentNo { get; set; }
        public string ControlNumber { get; set; }
        public string PaymentPeriod { get; set; }
        /// <summary>
        /// A string property, not a System.Exception object, so it holds only text.
        /// </summary>
        public string Exception { get; set; }
        public bool IsModified { get; set; }
        /// <summary>
        /// bool? has three states: null, false and true. A test such as IsUsed == true treats null
        /// as false, and IsUsed.Value throws when the property is null.
        /// </summary>
        public bool? IsUsed { get; set; }
        /// <summary>
        /// Nullable, unlike IsPaymentPeriodSplitted below, which defaults to false; the two flags
        /// are set independently.
        /// </summary>
        public bool? IsSplitted { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? NormalisedDate { get; set; }
        public int? UserId { get; set; }
        public string PlatformCode { get; set; }
        /// <summary>
        /// Held separately from Amount and not computed from it here, so a Balance is only as
        /// current as whoever last set it.
        /// </summary>
        public decimal? Balance { get; set; }
        public string StateCode { get; set; }
        public bool IsPaymentPeriodSplitted { get; set; }
        public bool IsPushedToPlatformOwner { get; set; }
        /// <summary>
        /// A separate field from PayerUtin; this class copies neither into the other.
        /// </summary>
        public string FinalUTIN { get; set; }
        public string CurrencyCode { get; set; }
        public bool IsDateExtended { get; set; }
    }

    /// <summary>
    /// A split payment row, the parent copy or one payer's share; mapped to and from
    /// CollectionSplittedReport.
    /// </summary>
    public class CollectionSplittedReportDto
    {
        public string MerchantCode { get; set; }
        public string ColProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// Links a row to the PaymentRefNumber of the payment it was split from, so rows that share
        /// this value belong to one split.
        /// </summary>
        public string ParentPaymentRefNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Non-nullable here, while CollectionReportsDto.Amount is decimal?. Copying a null amount
        /// across needs an explicit value such as 0, because a decimal cannot hold null.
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
        /// <summary>
        /// Nullable and independent of SplittedBy, so either one can be set without the other.
        /// </summary>
        public DateTime? SplittedOn { get; set; }
        public string SplittedBy { get; set; }
        public string AssessmentNo { get; set; }
        public string ControlNumber { get; set; }
        public string PaymentPeriod { get; set; }
        public string PlatformCode { get; set; }
        public string CurrencyCode { get; set; }
    }

    /// <summary>
    /// A receipt row of the revenue database; mapped to and from tblCollectionReport.
    /// </summary>
    public class TblCollectionReportDto
    {
        public string MerchantCode { get; set; }
        /// <summary>
        /// ProviderCode here pairs with ColProviderCode in CollectionReportsDto, and name-based
        /// copying will not match the two.
        /// </summary>
        public string ProviderCode { get; set; }
        public string ChannelCode { get; set; }
        public string PaymentRefNumber { get; set; }
        public string CurrencyCode { get; set; }
        public string DebitTranID { get; set; }
        public string CMUDownloadStatus { get; set; }
        public string TaxSmartDownloadStatus { get; set; }
        public string Memo { get; set; }
        public string OGVASUploadStatus { get; set; }
        public string HomeOwnersStatus { get; set; }
        public string UploadStatus { get; set; }
        public string UsedBy { get; set; }
        public DateTime? DateUsed { get; set; }
        public string ApprovedBy { get; set; }
        public DateTime? DateApproved { get; set; }
        public string Approval { get; set; }
        public string ConsultantsDownloadStatus { get; set; }
        public string MappingConditionDescription { get; set; }
        /// <summary>
        /// A lower-case name and a nullable flag; a null value is distinct from false and has to be
        /// handled on read.
        /// </summary>
        public bool? isBreakDown { get; set; }
        public bool? isBulk { get; set; }
        /// <summary>
        /// Spelled ReversalID here and ReversalId in the other report types; any code that matches
        /// names with exact case treats these as different members.
        /// </summary>
        public int? ReversalID { get; set; }
        public string UpdateMessage { get; set; }
        public string RoadTaxTransferStatus { get; set; }
        public string NormalisedBy { get; set; }
        public DateTime? DateNormalised { get; set; }
        public string AssessmentNumber { get; set; }
        public int? ApplicationID { get; set; }
        public DateTime? DateUpdated { get; set; }
        /// <summary>
        /// Nullable amount; AmountWords is a separate string and is not derived from this value by
        /// the class.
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
        /// <summary>
        /// Nullable here, whereas CreatedDate in CollectionReportsDto is a non-nullable DateTime,
        /// so moving a null across needs a chosen default.
        /// </summary>
        public DateTime? DateCreated { get; set; }
        public string CentralDownload { get; set; }
        public string ControlNumber { get; set; }
        public DateTime? PrintedDate { get; set; }
        public string PrintedBy { get; set; }
        public string GeneratedBy { get; set; }
        public string ReceiptDownloadStatus { get; set; }
        public string AmountWords { get; set; }
        public string Status { get; set; }
        public string PostedBy { get; set; }
        public DateTime? ChequeValueDate { get; set; }
        public string ReceiptNo { get; set; }
        public DateTime? ReceiptDate { get; set; }
        public string ICMAeReceipts { get; set; }
        public DateTime? EReceiptsDate { get; set; }
        public string EReceipts { get; set; }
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
        public string StationCode { get; set; }
        public string TownName { get; set; }
        /// <summary>
        /// The id and the name of the town are separate, just like ChequeBankCodeListID and
        /// ChequeBankCodeName; neither is looked up from the other here.
        /// </summary>
        public int? TownListID { get; set; }
        public DateTime? DateChequeReturned { get; set; }
        public string ChequeBankCodeName { get; set; }
        public int? ChequeBankCodeListID { get; set; }
        public string ChequeNumber { get; set; }
        /// <summary>
        /// A free string alongside PaymentMethodCode; this class keeps the two strings apart.
        /// </summary>
        public string PaymentMethod { get; set; }
        /// <summary>
        /// Unlike the other payment types in this file, PaymentDate is nullable here.
        /// </summary>
        public DateTime? PaymentDate { get; set; }
        public string ChequeStatus { get; set; }
        /// <summary>
        /// Channel and Provider sit beside ChannelCode and ProviderCode as separate strings.
        /// </summary>
        public string Channel { get; set; }
        public string Provider { get; set; }
    }

    /// <summary>
    /// Payments for PDMS, with the merchant's total count.
    /// </summary>
    public class PDMSCollectionReportDto
    {
        /// <summary>
        /// Nothing ties this count to the list's length, so it can differ from
        /// collectionReportDetails.Count; null means no count was set.
        /// </summary>
        public long? TotalCount { get; set; }
        /// <summary>
        /// Not created by the class, so a new instance holds null here and enumerating it before
        /// assignment throws NullReferenceException.
        /// </summary>
        public List<CollectionReportDetails> collectionReportDetails { get; set; }
    }

    /// <summary>
    /// A payment as pulled by PDMS.
    /// </summary>
    public class CollectionReportDetails
    {
        public string PayerName { get; set; }
        public string PayerUtin { get; set; }
        public string PayerAddress { get; set; }
        public string PaymentRefNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal? Amount { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string BankName { get; set; }
        public string BranchName { get; set; }
        /// <summary>
        /// Named ChannelOfPayment rather than ChannelCode, so name-based copying from the report
        /// types leaves it unset.
        /// </summary>
        public string ChannelOfPayment { get; set; }
        public string IcmaReceipt { get; set; }
        public string PostedBy { get; set; }
        /// <summary>
        /// Non-nullable, so it reads DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// Payments pulled by an external party: how many are available and how many were returned.
    /// </summary>
    public class PaymentsPulledDto
    {
        /// <summary>
        /// A long? that can be null, while TotalPulledRecord is a plain int that defaults to 0. For
        /// example, 5000 available rows with 100 returned would read 5000 and 100.
        /// </summary>
        public long? TotalAvailableRecord { get; set; }
        public int TotalPulledRecord { get; set; }
        /// <summary>
        /// Null until assigned; TotalPulledRecord is not computed from this list's count by the
        /// class.
        /// </summary>
        public List<CollectionReportPulled> CollectionReportDetails { get; set; }
    }

    /// <summary>
    /// A payment as pulled by an external party; NotificationDate is when it was recorded.
    /// </summary>
    public class CollectionReportPulled
    {
        public string PayerName { get; set; }
        public string PayerUtin { get; set; }
        public string PayerAddress { get; set; }
        public string PaymentRefNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// A non-nullable date separate from PaymentDate, so each has to be set on its own.
        /// </summary>
        public DateTime NotificationDate { get; set; }
        public decimal? Amount { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string BankName { get; set; }
        public string BranchName { get; set; }
        public string ChannelOfPayment { get; set; }
        public string PostedBy { get; set; }
    }

    /// <summary>
    /// A payer's payments, with their count.
    /// </summary>
    public class CollectionReportTaxSmartResponseDto
    {
        /// <summary>
        /// Independent of the list below and null when unset.
        /// </summary>
        public long? TotalCount { get; set; }
        public List<CollectionReportTaxSmartDto> collectionReportDetails { get; set; }
    }

    /// <summary>
    /// One payment of a payer.
    /// </summary>
    public class CollectionReportTaxSmartDto
    {
        public string PayerName { get; set; }
        /// <summary>
        /// Spelled PayerId here but PayerID in the report types, which matters for any code that
        /// matches names by exact case.
        /// </summary>
        public string PayerId { get; set; }
        public string PaymentRefNumber { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        /// <summary>
        /// Non-nullable, so filling it from a decimal? amount needs a choice for null, such as 0.
        /// </summary>
        public decimal Amount { get; set; }
        public string ReceiptNo { get; set; }
        public DateTime PaymentDate { get; set; }
    }

    /// <summary>
    /// Outcome per reference of a download update.
    /// </summary>
    public class CollectionReportUpdateResponse
    {
        /// <summary>
        /// Shares its name with its element type, which C# allows. The list is null until it is
        /// assigned.
        /// </summary>
        public List<CollectionReportUpdate> CollectionReportUpdate { get; set; }
    }

    /// <summary>
    /// Outcome for one reference: StatusId 1 updated, -1 not found or not saved.
    /// </summary>
    public class CollectionReportUpdate
    {
        public string StatusMessage { get; set; }
        /// <summary>
        /// An int that defaults to 0, which is neither 1 nor -1, so an instance left untouched
        /// reads as neither outcome.
        /// </summary>
        public int StatusId { get; set; }
        /// <summary>
        /// Holds the reference the outcome refers to, so callers can pair each result with the
        /// reference they sent.
        /// </summary>
        public string ReferenceNumber { get; set; }
    }

    /// <summary>
    /// One payment to link to a payer.
    /// </summary>
    public class CollectionNormaliseDto
    {
        public string PaymentRefNumber { get; set; }
        public string PayerUtin { get; set; }
        public string PayerName { get; set; }
        /// <summary>
        /// Shares its name with NormalisedBy in CollectionReportsDto and TblCollectionReportDto, so
        /// name-based copying carries it across.
        /// </summary>
        public string NormalisedBy { get; set; }
    }

    /// <summary>
    /// A collection found by a search: the collection with its revenue head, sub-head and type, or
    /// a normalised report with its receipt details and categories.
    /// </summary>
    public class CollectionSearchResponseDto
    {
        /// <summary>
        /// Nullable, so a result built from a normalised report can leave it unset.
        /// </summary>
        public int? Id { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// One of three reference properties on this type, with PaymentRefNumber and
        /// PaymentReferenceNo; none is copied into another here, so readers must use the one that
        /// was filled.
        /// </summary>
        public string PaymentReference { get; set; }
        public string TaxPayerId { get; set; }
        public string TaxPayerName { get; set; }
        public string TaxPayerTIN { get; set; }
        public string TaxPayerAddress { get; set; }
        public string TaxPayerEmailAddress { get; set; }
        public string TaxPayerPhoneNo { get; set; }
        public string RevenueHeadCode { get; set; }
        public string RevenueHeadName { get; set; }
        public string RevenueSubHeadCode { get; set; }
        public string RevenueSubHeadName { get; set; }
        public string CollectionReference { get; set; }
        public string PaymentOrderReference { get; set; }
        public DateTime? CollectionDate { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string CollectionStatus { get; set; }
        public string Description { get; set; }
        public int? LoadById { get; set; }
        public string CollectionModeCode { get; set; }
        public string CollectionTypeCode { get; set; }
        public string CollectionTypeName { get; set; }
        public int? Quantity { get; set; }
        public int? CollectionChannelId { get; set; }
        public string PaymentStatus { get; set; }
        /// <summary>
        /// ReceiptNumber and ReceiptNo are separate properties, and neither is filled from the
        /// other.
        /// </summary>
        public string ReceiptNumber { get; set; }
        public string PaymentRefNumber { get; set; }
        public string PayerId { get; set; }
        public string PayerName { get; set; }
        /// <summary>
        /// Defaults to false; CollectionNormalisation below stays null unless it is assigned,
        /// whatever this flag holds.
        /// </summary>
        public bool IsNormalised { get; set; }
        public CollectionNormalisationDto CollectionNormalisation { get; set; }
        public string ProviderName { get; set; }
        public string ChannelName { get; set; }
        public string PaymentMethodName { get; set; }
        public string ReceiptNo { get; set; }
        public string PaymentReferenceNo { get; set; }
        public string MerchantCode { get; set; }
        /// <summary>
        /// Spelled as it stands and independent of Amount above; the same spelling is used in
        /// CollectionReportNormalInternalDto and CollectionReportOutputDto, so name-based copying
        /// between them matches.
        /// </summary>
        public decimal? TransacionAmount { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentChannel { get; set; }
        public DateTime? TransactionDateTime { get; set; }
        public string RevenueCode { get; set; }
        public string DepositSlipNumber { get; set; }
        public string ServiceCode { get; set; }
        public string BankBranch { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// Holds CollectionSplittedReportDto objects, while CollectionReportNormalInternalDto holds
        /// CollectionSplittedReport entities, so moving lines between them needs a per-item
        /// conversion.
        /// </summary>
        public List<CollectionSplittedReportDto> categories { get; set; }
    }

    /// <summary>
    /// To whom, when and by whom a payment was normalised.
    /// </summary>
    public class CollectionNormalisationDto
    {
        public string NormalisedTo { get; set; }
        public DateTime? DateNormalised { get; set; }
        /// <summary>
        /// Set apart from NormalisedTo and DateNormalised; all three are optional.
        /// </summary>
        public string NormalisedBy { get; set; }
    }

    /// <summary>
    /// A normalised collection report with its split lines, and the lookup names and
    /// normalisation flag a raw search adds to it.
    /// </summary>
    public class CollectionReportNormalInternalDto
    {
        public string ReceiptNo { get; set; }
        public string PaymentReferenceNo { get; set; }
        public string MerchantCode { get; set; }
        public decimal? TransacionAmount { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentChannel { get; set; }
        public DateTime? TransactionDateTime { get; set; }
        public string RevenueCode { get; set; }
        public string DepositSlipNumber { get; set; }
        public string ServiceCode { get; set; }
        public string BankBranch { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// Holds domain entities rather than DTOs, and is null until assigned.
        /// </summary>
        public List<CollectionSplittedReport> CollectionReportNormalSplit { get; set; }
        public bool IsNormalised { get; set; }
        public string ProviderName { get; set; }
        public string ChannelName { get; set; }
        public string PaymentMethodName { get; set; }
        /// <summary>
        /// The whole domain entity with the same name as its type, kept beside the copied receipt
        /// fields; it is null unless a caller sets it.
        /// </summary>
        public CollectionReport CollectionReport { get; set; }
    }

    /// <summary>
    /// The receipt details of a normalised collection report and its split lines.
    /// </summary>
    public class CollectionReportOutputDto
    {
        public string ReceiptNo { get; set; }
        public string PaymentReferenceNo { get; set; }
        public string MerchantCode { get; set; }
        public decimal? TransacionAmount { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentChannel { get; set; }
        public DateTime? TransactionDateTime { get; set; }
        public string RevenueCode { get; set; }
        public string DepositSlipNumber { get; set; }
        public string ServiceCode { get; set; }
        public string BankBranch { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// Entity list, as in CollectionReportNormalInternalDto, so the two share this member by
        /// name.
        /// </summary>
        public List<CollectionSplittedReport> CollectionReportNormalSplit { get; set; }
    }

    /// <summary>
    /// References to check before normalising them to a payer, with the payer's name.
    /// </summary>
    public class CollectionSearchNormRequestDto
    {
        /// <summary>
        /// Null until set; an empty list gives nothing to check.
        /// </summary>
        public List<string> PaymentReferences { get; set; }
        /// <summary>
        /// The name that each reference's payment is compared against when deciding whether it
        /// matches.
        /// </summary>
        public string PayerName { get; set; }
    }

    /// <summary>
    /// Outcome of the check for one reference, with the payment when its payer name matches.
    /// </summary>
    public class CollectionReportNormDto
    {
        public string PaymentReference { get; set; }
        /// <summary>
        /// Defaults to false, so an outcome left unset reads as a failure.
        /// </summary>
        public bool Status { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// Filled only when the payer name matches, going by the class summary, so check it for
        /// null before use.
        /// </summary>
        public CollectionSearchResponseDto CollectionReport { get; set; }
    }
}
