using System;
using System.Collections.Generic;

namespace Application.Dtos
{
    /// <summary>
    /// A road tax record with its vehicle and notification state; mapped to and from
    /// RoadTaxesRecord and RoadTaxesRevenue.
    /// </summary>
    public class RoadTaxesDto
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string PayerAddress { get; set; }
        public string PaymentRefNumber { get; set; }
        public string TransactionRefNo { get; set; }
        public decimal Amount { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public DateTime DateCreated { get; set; }
        public string TransactionTypeCode { get; set; }
        public string TransactionTypeName { get; set; }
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
        public string IssueDate { get; set; }
        public string ExpiryDate { get; set; }
        public string TransDate { get; set; }
        public string ProcessingPoint { get; set; }
        public string UniqueReference { get; set; }
        public bool IsSentToVIS { get; set; }
        public DateTime? SentToVISOn { get; set; }
        public string VISResponseMsg { get; set; }
        public bool NotifyAutoReg { get; set; }
        public DateTime? NotifyAutoRegOn { get; set; }
        public string NotifyAutoRegMsg { get; set; }
    }

    /// <summary>
    /// A collection report payment under a road tax revenue code.
    /// </summary>
    public class CollectionRoadTaxesReportsDto
    {
        public string PaymentRefNumber { get; set; }
        public string AssessmentNo { get; set; }
        public decimal Amount { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public DateTime PaymentDate { get; set; }
    }

    /// <summary>
    /// One product line of a road tax transaction, as received from AutoReg.
    /// </summary>
    public class RoadTaxesTransactionDetailsDto
    {
        public string TransactionRefNo { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// One product line of a road tax transaction, as stored and as pulled by PDMS.
    /// </summary>
    public class RoadTaxesTransactionsDetailDto
    {
        public string TransactionRefNo { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public double Amount { get; set; }
        public string ProductPaymentRefNumber { get; set; }
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// Road tax records and product lines not yet downloaded, with the records' total count.
    /// </summary>
    public class PDMSRoadTaxesReport
    {
        public long? TotalCount { get; set; }
        public List<PDMSRoadTaxesDto> roadTaxesDetails { get; set; }
        public List<RoadTaxesTransactionsDetailDto> roadTaxesTransactionDetails { get; set; }
    }

    /// <summary>
    /// Road tax product lines not yet downloaded, with the lines' total count.
    /// </summary>
    public class PDMSRoadTaxesDetailsReport
    {
        public long? TotalCount { get; set; }
        public List<RoadTaxesTransactionsDetailDto> roadTaxesTransactionDetails { get; set; }
    }

    /// <summary>
    /// A road tax record as pulled by PDMS.
    /// </summary>
    public class PDMSRoadTaxesDto
    {
        public string PaymentRefNumber { get; set; }
        public decimal Amount { get; set; }
        public string Name { get; set; }
        public string PayerAddress { get; set; }
        public string RevenueName { get; set; }
        public string RevenueCode { get; set; }
        public string AgencyName { get; set; }
        public string AgencyCode { get; set; }
        public DateTime DateCreated { get; set; }
        public string TransactionRefNo { get; set; }
        public string Phone { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleEngineNo { get; set; }
        public string VehicleChasisNo { get; set; }
        public string StateRegistered { get; set; }
        public string OwnersStateofResidence { get; set; }
        public string ProcessingPoint { get; set; }
        public string EngineCapacity { get; set; }
        public string IssueDate { get; set; }
        public string ExpiryDate { get; set; }
        public string TransDate { get; set; }
    }

    /// <summary>
    /// Outcome per transaction reference of a road tax download update.
    /// </summary>
    public class UpdateRoadTaxesDownloadedResponse
    {
        public List<RoadTaxesUpdate> roadTaxesUpdate { get; set; }
    }

    /// <summary>
    /// Outcome for one reference: StatusId 1 updated, -1 not found or not saved.
    /// </summary>
    public class RoadTaxesUpdate
    {
        public string StatusMessage { get; set; }
        public int StatusId { get; set; }
        public string ReferenceNumber { get; set; }
    }

    /// <summary>
    /// Outcome per product line of a road tax details download update.
    /// </summary>
    public class UpdateRoadTaxesDetailsDownloadedResponse
    {
        public List<RoadTaxesDetailsUpdate> roadTaxesDetailsUpdate { get; set; }
    }

    /// <summary>
    /// Outcome for one product line: StatusId 1 updated, -1 not found or not saved.
    /// </summary>
    public class RoadTaxesDetailsUpdate
    {
        public string StatusMessage { get; set; }
        public int StatusId { get; set; }
        public string ReferenceNumber { get; set; }
    }
}
