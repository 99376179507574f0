/*
 * Declares the MediatR request types for the read side. Each class holds only the inputs of one
 * lookup, and its IRequestWrapper type argument fixes what its handler replies with, wrapped in
 * Response. MediatR picks the handler by the request's type. Two queries with identical fields,
 * such as VerifyPaymentDetailsQuery and VerifyPaymentDetailsForAssessmentPurposeQuery, therefore
 * still reach different handlers. Classes with no properties carry no filter of their own.
 */
using System;
using System.Collections.Generic;
using Application.Dtos;
using Application.Models;
using Application.Models.AutoRegPaymentNotification;
using Application.Wrappers;
using Domain.Entities;

namespace Application.Queries
{
    public class GetRevenueDetailsQuery : IRequestWrapper<RevenueDetailsDto>
    {
        public string RevenueCode { get; set; }
    }

    public class VerifyPaymentDetailsQuery : IRequestWrapper<PaymentDetails>
    {
        public string PaymentReferenceNo { get; set; }
    }

    public class VerifyPaymentDetailsForAssessmentPurposeQuery : IRequestWrapper<PaymentDetails>
    {
        public string PaymentReferenceNo { get; set; }
    }

    public class GetAllAgencyByMerchantCodeQuery : IRequestWrapper<List<CollectionAgencyDto>>
    {
        public string BillPurpose { get; set; }
        public string MerchantCode { get; set; }
    }

    public class GetAllAgencyForPaymentQuery : IRequestWrapper<List<CollectionAgencyDto>>
    {
        /// <summary>
        /// Mode is a plain int with no enum here, so an unset value arrives as 0.
        /// </summary>
        public int Mode { get; set; }
        public string MerchantCode { get; set; }
    }

    public class GetAllRevenueByAgencyIdQuery : IRequestWrapper<List<CollectionRevenueDto>>
    {
        public bool InvoicePurpose { get; set; }
        public int AgencyId { get; set; }
    }

    public class GetAllRevenueByAgencyIdForPaymentsQuery : IRequestWrapper<List<CollectionRevenueDto>>
    {
        public int Mode { get; set; }
        public int AgencyId { get; set; }
    }

    public class GetAllRevenuePaymentsByRevenueCodeQuery : IRequestWrapper<List<CollectionRevenuePaymentsDto>>
    {
        public string RevenueCode { get; set; }
    }

    public class GetAllRevenuePaymentsDetailsQuery : IRequestWrapper<List<CollectionRevenueAgenciesDto>>
    {
        public string Purpose { get; set; }
        public string RevenueCode { get; set; }
        public string SecretKey { get; set; }
    }

    public class ViewAllFRSCVehicleOwnershipQuery : IRequestWrapper<List<FRSCVehicleOwnership>>
    {
        /// <summary>
        /// These are DateTime values, whereas the other date ranges in this file are strings.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class GetAllIGRBanksQuery : IRequestWrapper<List<CollectionBankDto>>
    {
    }

    public class GetAllIGRBanksForInterUseQuery : IRequestWrapper<List<CollectionBankDto>>
    {
    }

    /// <summary>
    /// Has the same result type as IEntityManager.GetAllCollectionBankAndBranch, which takes no
    /// argument; this query has no fields to pass to it.
    /// </summary>
    public class GetAllIGRBanksAndBranchesQuery : IRequestWrapper<List<CollectionBankAndBranchDto>>
    {
    }

    public class GetAllIGRBanksBranchQuery : IRequestWrapper<List<CollectionBankBranchDto>>
    {
        public string BankCode { get; set; }
    }

    public class GetAllAgenciesRevenueQuery : IRequestWrapper<List<AgenciesRevenueDto>>
    {
    }

    public class GetAllPaymentsPendingPayersLedgerPushQuery : IRequestWrapper<List<CollectionReportDto>>
    {
    }

    public class GetAllPaymentsForPdmsQuery : IRequestWrapper<PDMSCollectionReportDto>
    {
        public bool IncludeBackLog { get; set; }
    }

    /// <summary>
    /// Payments report read one page at a time.
    /// </summary>
    public class GetAllPaymentsWithPaginationQuery : IRequestWrapper<PDMSCollectionReportDto>
    {
        /// <summary>
        /// Both are ints that arrive as 0 when left out of the request.
        /// </summary>
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }

    public class GetAllFRSCVehicleOwnershipForPdmsQuery : IRequestWrapper<FRSCVehicleOwnershipDto>
    {
        public bool IncludeBackLog { get; set; }
    }

    public class GetPaymentsForExternalPartyQuery : IRequestWrapper<PaymentsPulledDto>
    {
        /// <summary>
        /// Dates arrive as strings, unlike the DateTime range of ViewAllFRSCVehicleOwnershipQuery,
        /// so turning them into dates is up to the handler.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string PartnerCode { get; set; }
    }

    public class GetPaymentDetailsByPayerIdQuery : IRequestWrapper<CollectionReportTaxSmartResponseDto>
    {
        public string PayerUtin { get; set; }
    }

    public class DownloadAllRoadTaxesPdmsQuery : IRequestWrapper<PDMSRoadTaxesReport>
    {
        public bool IncludeBackLog { get; set; }
    }

    public class DownloadAllRoadTaxesDetailsPdmsQuery : IRequestWrapper<PDMSRoadTaxesDetailsReport>
    {
        public bool IncludeBackLog { get; set; }
    }

    public class GetPaymentDetailsQuery : IRequestWrapper<List<CollectionReportDto>>
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    /// <summary>
    /// Its CustomerId is the value IEntityManager.GetRoadTaxesPaymentDetailsBycustomerId takes as a
    /// bare string.
    /// </summary>
    public class GetRoadTaxesPaymentDetailsBycustomerIdQuery : IRequestWrapper<RoadTaxesPaymentNotificationOnDemand>
    {
        public string CustomerId { get; set; }
    }

    public class MoveRecordToRoadTaxesTblQuery : IRequestWrapper<string>
    {
        public string CustomerId { get; set; }
    }

    /// <summary>
    /// Receipt of the online payment with this reference.
    /// </summary>
    public class GenerateOnlineReceiptQuery : IRequestWrapper<OnlinePaymentDetails>
    {
        public string RefNo { get; set; }
    }

    public class VerifyReceiptsDetailsQuery : IRequestWrapper<VerifyReceiptsDetailsResponse>
    {
        /// <summary>
        /// The reply carries one ReceiptsDetails per entry in this list.
        /// </summary>
        public List<ReceiptsDetailsRequest> receiptsDetailsRequest { get; set; }
    }

    /// <summary>
    /// One receipt to verify: the payment reference and the amount the caller holds.
    /// </summary>
    public class ReceiptsDetailsRequest
    {
        public string PaymentRefNumber { get; set; }
        /// <summary>
        /// Non-nullable, unlike the nullable Amount on PaymentDetails and ReceiptsDetails, so an
        /// omitted amount arrives as 0.
        /// </summary>
        public decimal PaymentAmount { get; set; }
    }
}
