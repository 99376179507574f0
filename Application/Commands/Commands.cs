/*
 * Declares the request shapes for payment normalisation, revenue and agency creation, vehicle
 * ownership, download acknowledgements, payment edits, VIS notification, splitting and road tax
 * recording. Classes that implement IRequestWrapper<T> name through T the result their handler
 * gives back, and the rest declare no result type. Several commands hold lists of one-field detail
 * classes, so a single request can name many records by reference.
 */
using System;
using System.Collections.Generic;
using Application.Dtos;
using Application.Enums;
using Application.Models.Collections;
using Application.Models.RoadTaxesRequests;
using Application.Wrappers;

namespace Application.Commands
{
    /// <summary>
    /// Declares a string result through IRequestWrapper. Value-type fields such as SourceId and
    /// ProposedAmount read 0 when a caller omits them, so an omitted amount cannot be told from an
    /// explicit zero.
    /// </summary>
    public class AssNormOrCreditNoteCommand : IRequestWrapper<string>
    {
        public int SourceId { get; set; }
        public string PaymentRefNumber { get; set; }
        public decimal ProposedAmount { get; set; }
        public string AssessmentNo { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        /// <summary>
        /// Nullable, unlike the DateTime fields of the other commands, so a missing payment date
        /// stays visible as null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? PaymentDate { get; set; }
        public string PlatFormName { get; set; }
        public string PayerUtin { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PaymentChannel { get; set; }
        public string PaymentMethodCode { get; set; }
        public string ApprovedBy { get; set; }
        public string PaymentPeriod { get; set; }
    }

    /// <summary>
    /// An unset Mode takes the zero value of AgencyRevenueCreationModeEnum. The same holds on
    /// CreateAgencyCommand, which declares no result type because it does not implement
    /// IRequestWrapper.
    /// </summary>
    public class CreateRevenueCommand : IRequestWrapper<string>
    {
        public string DestinationAgencyCode { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public bool IsExternalParty { get; set; }
        public string AgencyCode { get; set; }
        public AgencyRevenueCreationModeEnum Mode { get; set; }
    }

    public class CreateAgencyCommand
    {
        public string AgencyName { get; set; }
        public string ShortName { get; set; }
        public bool IsExternalParty { get; set; }
        public AgencyRevenueCreationModeEnum Mode { get; set; }
        public string AgencyCode { get; set; }
    }

    /// <summary>
    /// Batches many vehicles into one request; the declared result is a list of
    /// CreateVehicleOwnershipResponse.
    /// </summary>
    public class CreateVehicleOwnershipCommand : IRequestWrapper<List<CreateVehicleOwnershipResponse>>
    {
        public List<VehicleOwnershipRequest> Request { get; set; }
    }

    /// <summary>
    /// One vehicle's proof of ownership as sent by the caller.
    /// </summary>
    public class VehicleOwnershipRequest
    {
        /// <summary>
        /// These fields match FRSCVehicleOwnership by name and type; that entity adds only Id,
        /// ReceivedOn and IsDownloadedToPDMS.
        /// </summary>
        public string Reference { get; set; }
        public string PlateNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhoneNumber { get; set; }
        public decimal Amount { get; set; }
        public string ServiceName { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleCategory { get; set; }
        public string VehicleType { get; set; }
        /// <summary>
        /// Non-nullable, so an omitted service date arrives as DateTime.MinValue.
        /// </summary>
        public DateTime ServiceDate { get; set; }
        public string CustomerAddress { get; set; }
        public string Center { get; set; }
    }

    /// <summary>
    /// Names ownership records only by Reference, the same string column FRSCVehicleOwnership
    /// holds. It declares a CollectionReportUpdateResponse result, as
    /// DownloadAllPaymentsUpdateCommand does for payment references.
    /// </summary>
    public class DownloadAllFRSCVehicleOwnershipUpdateCommand : IRequestWrapper<CollectionReportUpdateResponse>
    {
        public List<VehicleOwnershipUpdateDetail> UpdateDetails { get; set; }
    }

    public class VehicleOwnershipUpdateDetail
    {
        public string Reference { get; set; }
    }

    public class DownloadAllPaymentsUpdateCommand : IRequestWrapper<CollectionReportUpdateResponse>
    {
        public List<CollectionReportUpdateDetail> collectionReportUpdateDetails { get; set; }
    }

    public class CollectionReportUpdateDetail
    {
        public string PaymentRefNumber { get; set; }
    }

    public class ModifyPaymentDetailsCommand : IRequestWrapper<string>
    {
        public string PaymentRefNumber { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string PaymentPeriod { get; set; }
    }

    public class NotifyVISCommand : IRequestWrapper<VISResponse>
    {
        public string TransactionRefNo { get; set; }
    }

    public class PaymentNofificationCommand
    {
        public PaymentCollectionReportRequest CollectionReportDetails { get; set; }
    }

    /// <summary>
    /// This command and UpdateAllRoadTaxesDetailsDownloadedCommand share the property name
    /// collectionReportDetails but differ in element type: here entries carry a TransactionRefNo,
    /// there a ProductTransactionRefNo.
    /// </summary>
    public class UpdateAllRoadTaxesDownloadedCommand
    {
        public List<RoadTaxesDownloadedDetail> collectionReportDetails { get; set; }
    }

    public class RoadTaxesDownloadedDetail
    {
        public string TransactionRefNo { get; set; }
    }

    public class UpdateAllRoadTaxesDetailsDownloadedCommand
    {
        public List<RoadTaxesDetailsDownloadedDetail> collectionReportDetails { get; set; }
    }

    public class RoadTaxesDetailsDownloadedDetail
    {
        public string ProductTransactionRefNo { get; set; }
    }

    public class SendSplittedRecordCommand
    {
        public string PaymentRefNumber { get; set; }
    }

    public class PrintReceiptLocalCommand
    {
        public string PaymentRefNumber { get; set; }
        public bool IsSplittedReceipt { get; set; }
    }

    /// <summary>
    /// Nothing in these types ties the total of the shares' SplitedAmount to AmountPaid. For shares
    /// of 600, null and 400 against an AmountPaid of 1,000, Sum over decimal? skips the null and
    /// yields 1,000.
    /// </summary>
    public class PaymentSplittingCommand
    {
        public string PaymentRefNumber { get; set; }
        public decimal AmountPaid { get; set; }
        public List<PaymentSplittedDetails> PaymentSplittedDetail { get; set; }
        public DateTime ApprovedOn { get; set; }
        public string ApprovedBy { get; set; }
    }

    /// <summary>
    /// One payer's share of a split payment.
    /// </summary>
    public class PaymentSplittedDetails
    {
        public string PayerName { get; set; }
        /// <summary>
        /// Nullable, so a share may arrive without an amount, and any arithmetic on it has to
        /// handle null.
        /// </summary>
        public decimal? SplitedAmount { get; set; }
        public string PayerUtin { get; set; }
        public string PayerAddress { get; set; }
        public string SplittedPaymentRefNumber { get; set; }
        public string SplittedReceiptNo { get; set; }
        public string SplittedIcmaReceipt { get; set; }
    }

    public class PushedToPayersLedgerStatusCommand
    {
        public string PaymentRefNumber { get; set; }
    }

    /// <summary>
    /// RoadTaxesRecord stores payer details in Name, Phone and Address, while the vehicle and date
    /// fields here share names with its columns.
    /// </summary>
    public class RoadTaxesRecordCollectionsCommand
    {
        public string PayerName { get; set; }
        public string PayerPhoneNo { get; set; }
        public string PayerAddress { get; set; }
        public string PaymentRefNumber { get; set; }
        public string TransactionRefNo { get; set; }
        public decimal Amount { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleEngineNo { get; set; }
        public string VehicleChasisNo { get; set; }
        public string StateRegistered { get; set; }
        public string OwnersStateofResidence { get; set; }
        public string EngineCapacity { get; set; }
        /// <summary>
        /// IssueDate, ExpiryDate and TransDate are text, as on RoadTaxesRecord, so no date format
        /// is enforced on the way in.
        /// </summary>
        public string IssueDate { get; set; }
        public string ExpiryDate { get; set; }
        public string TransDate { get; set; }
        public string ProcessingPoint { get; set; }
        public List<RoadTaxesTransactionDetailRequest> TransactionDetail { get; set; }
    }

    /// <summary>
    /// One product line of a road-taxes transaction.
    /// </summary>
    public class RoadTaxesTransactionDetailRequest
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// A double, whereas RoadTaxesTransactionDetails.Amount is decimal, so copying one into the
        /// other needs an explicit conversion; for example, (decimal)1500.0 gives 1500.
        /// </summary>
        public double ProductAmount { get; set; }
        public string ProductPaymentRefNumber { get; set; }
    }

    public class ProcessPaymentNormalisationCommand
    {
        /// <summary>
        /// A separate int, not derived from CollectionNormaliseItems, so it can disagree with the
        /// list's Count.
        /// </summary>
        public int PaymentItemCount { get; set; }
        public List<CollectionNormaliseDto> CollectionNormaliseItems { get; set; }
        public string MerchantCode { get; set; }
    }
}
