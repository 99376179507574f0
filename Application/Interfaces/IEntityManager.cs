/*
 * Declares the data operations behind the request handlers. Most take a command or query object
 * and a CancellationToken and reply with a Response of the result. Response's two-argument
 * constructor leaves Succeeded false, so a non-null Data alone does not mean success; callers read
 * Succeeded and Message as well. Two operations reply with MessageClass instead, where a StatusId
 * of 1 or -1 carries the outcome. GetRevenueDetailsAsync replies with the bare DTO.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Commands;
using Application.Dtos;
using Application.Models;
using Application.Models.AutoRegPaymentNotification;
using Application.Queries;
using Application.Queries.Collection;
using Application.Wrappers;
using Domain.Entities;

namespace Application.Interfaces
{
    /// <summary>
    /// The data operations the request handlers call.
    /// </summary>
    public interface IEntityManager
    {
        /// <summary>
        /// Replies with MessageClass, so callers test IsSuccessful (StatusId equal to 1) rather
        /// than a Succeeded flag.
        /// </summary>
        Task<MessageClass> ProcessAssNormOrCreditNote(AssNormOrCreditNoteCommand request, CancellationToken cancellationToken);
        /// <summary>
        /// Takes no CancellationToken, so no cancellation can be passed through this call.
        /// </summary>
        Task<Response<string>> CreateRevenue(CreateRevenueCommand request);
        /// <summary>
        /// Replies with a list of CreateVehicleOwnershipResponse, each with its own Status and
        /// StatusMessage. The outer Succeeded and each record's Status are read separately.
        /// </summary>
        Task<Response<List<CreateVehicleOwnershipResponse>>> CreateVehicleProofOfOwnership(CreateVehicleOwnershipCommand request, CancellationToken cancellationToken);
        Task<Response<CollectionReportUpdateResponse>> UpdateAllFRSCVehicleOwnershipDownloaded(DownloadAllFRSCVehicleOwnershipUpdateCommand request, CancellationToken cancellationToken);
        Task<Response<CollectionReportUpdateResponse>> UpdateAllPaymentsDownloaded(DownloadAllPaymentsUpdateCommand request, CancellationToken cancellationToken);
        Task<Response<string>> ModifyPaymentDetailsAsync(ModifyPaymentDetailsCommand request, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the transaction reference as a plain string and replies with MessageClass, unlike
        /// the Response-returning members around it.
        /// </summary>
        Task<MessageClass> PushSingleAutoRegRoadWorthinessToVIS(string transactionRefNo, CancellationToken cancellationToken);

        Task<Response<OnlinePaymentDetails>> GenerateOnlineReceiptAsync(GenerateOnlineReceiptQuery request, CancellationToken cancellationToken);
        Task<Response<List<AgenciesRevenueDto>>> GetAllAgenciesRevenueAsync(GetAllAgenciesRevenueQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionAgencyDto>>> GetAllAgencyByMerchantCode(GetAllAgencyByMerchantCodeQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionAgencyDto>>> GetAllAgencyForPaymentAsync(GetAllAgencyForPaymentQuery request, CancellationToken cancellationToken);
        Task<Response<FRSCVehicleOwnershipDto>> GetAllFRSCVehicleOwnershipForPdmsAsync(GetAllFRSCVehicleOwnershipForPdmsQuery request, CancellationToken cancellationToken);
        /// <summary>
        /// Takes no argument. GetAllIGRBanksAndBranchesQuery has the same
        /// List&lt;CollectionBankAndBranchDto&gt; result but carries no fields, so it has nothing
        /// to pass here.
        /// </summary>
        Task<Response<List<CollectionBankAndBranchDto>>> GetAllCollectionBankAndBranch();
        Task<Response<List<CollectionBankBranchDto>>> GetAllIGRBanksBranch(GetAllIGRBanksBranchQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionBankDto>>> GetAllIGRBanksForInterNalUse(GetAllIGRBanksForInterUseQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionBankDto>>> GetAllIGRBanks(GetAllIGRBanksQuery request, CancellationToken cancellationToken);
        Task<Response<PDMSCollectionReportDto>> GetAllPaymentsForPdmsAsync(GetAllPaymentsForPdmsQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionReportDto>>> GetAllPaymentsPendingPayersLedgerPushAsync(GetAllPaymentsPendingPayersLedgerPushQuery request, CancellationToken cancellationToken);
        Task<Response<PDMSCollectionReportDto>> GetAllPaymentsWithPaginationAsync(GetAllPaymentsWithPaginationQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionRevenueDto>>> GetAllRevenueByAgencyIdForPaymentsAsync(GetAllRevenueByAgencyIdForPaymentsQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionRevenueDto>>> GetAllRevenueByAgencyId(GetAllRevenueByAgencyIdQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionRevenuePaymentsDto>>> GetAllRevenuePaymentsByRevenueCode(GetAllRevenuePaymentsByRevenueCodeQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionRevenueAgenciesDto>>> GetAllRevenuePaymentsDetails(GetAllRevenuePaymentsDetailsQuery request, CancellationToken cancellationToken);
        Task<Response<PDMSRoadTaxesDetailsReport>> GetAllRoadTaxesDetailsForPdmsAsync(DownloadAllRoadTaxesDetailsPdmsQuery request, CancellationToken cancellationToken);
        Task<Response<PDMSRoadTaxesReport>> GetAllRoadTaxesForPdmsAsync(DownloadAllRoadTaxesPdmsQuery request, CancellationToken cancellationToken);
        Task<Response<CollectionReportTaxSmartResponseDto>> GetAllPaymentDetailsByPayerIdAsync(GetPaymentDetailsByPayerIdQuery request, CancellationToken cancellationToken);
        Task<Response<List<CollectionReportDto>>> GetPaymentDetailsFromFinance(GetPaymentDetailsQuery request, CancellationToken cancellationToken);
        Task<Response<PaymentsPulledDto>> GetPaymentsForExternalPartyAsync(GetPaymentsForExternalPartyQuery request, CancellationToken cancellationToken);
        /// <summary>
        /// Returns RevenueDetailsDto without a Response wrapper. GetRevenueDetailsQuery is an
        /// IRequestWrapper of that type, so a handler for that query must wrap the result in
        /// Response itself.
        /// </summary>
        Task<RevenueDetailsDto> GetRevenueDetailsAsync(GetRevenueDetailsQuery request);
        /// <summary>
        /// Takes the customer id as a string rather than
        /// GetRoadTaxesPaymentDetailsBycustomerIdQuery, so a caller holding that query passes its
        /// CustomerId.
        /// </summary>
        Task<Response<RoadTaxesPaymentNotificationOnDemand>> GetRoadTaxesPaymentDetailsBycustomerId(string customerId, CancellationToken cancellationToken);
        /// <summary>
        /// Likewise takes the bare customer id that MoveRecordToRoadTaxesTblQuery carries, and
        /// replies with a Response of string.
        /// </summary>
        Task<Response<string>> MoveRecordToRoadTaxesTblByCustomerId(string customerId, CancellationToken cancellationToken);
        Task<Response<PaymentDetails>> VerifyPaymentDetailsForAssessmentPurposeAsync(VerifyPaymentDetailsForAssessmentPurposeQuery request, CancellationToken cancellationToken);
        Task<Response<PaymentDetails>> VerifyPaymentDetailsAsync(VerifyPaymentDetailsQuery request, CancellationToken cancellationToken);
        Task<Response<VerifyReceiptsDetailsResponse>> VerifyReceiptsDetails(VerifyReceiptsDetailsQuery request, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the Domain FRSCVehicleOwnership entities themselves, not a DTO such as
        /// FRSCVehicleOwnershipPulled.
        /// </summary>
        Task<Response<List<FRSCVehicleOwnership>>> ViewAllFRSCVehicleOwnershipDetails(ViewAllFRSCVehicleOwnershipQuery request, CancellationToken cancellationToken);
        /// <summary>
        /// Like CreateRevenue and GetAllCollectionBankAndBranch, this takes no CancellationToken.
        /// </summary>
        Task<Response<List<CollectionSearchResponseDto>>> GetCollectionSearch(GetCollectionSearchQuery request);
    }
}
