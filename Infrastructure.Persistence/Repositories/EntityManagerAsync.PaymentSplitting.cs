/*
 * Splits a recorded payment into child payments, pushes a split or updated payment into a second
 * database for local receipt printing, and records payment normalisations.
 * ProcessPaymentSplittingAsync checks the source rows in _context and then, inside a transaction,
 * ProcessMainAndSplittedRecordsAsync writes one copy of the parent plus one child row per split
 * detail to CollectionSplittedReport. PrintReceiptLocalAsync then reads those split rows and
 * source rows from _context and either inserts a new tblCollectionReport into
 * _valmefenRevenueContext or updates an existing one there. The three public methods report
 * problems through a MessageClass status and message rather than by throwing. The private helpers
 * are called only from ProcessPaymentSplittingAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Interfaces;
using AutoMapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Takes one of two paths, chosen by IsSplittedReceipt. The split path inserts a new
        /// destination row built from the split row, the source collection row and the parent row
        /// already in the destination database. The other path only updates an existing destination
        /// row from the source row. Each lookup that finds nothing returns a failure message naming
        /// the missing piece, and no write happens until every lookup has succeeded.
        /// </summary>
        public async Task<MessageClass> PrintReceiptLocalAsync(PrintReceiptLocalCommand request, CancellationToken cancellationToken)
        {
            var response = new MessageClass();
            var collectionReportsList = new List<CollectionReport>();
            var splittedCollectionReportsList = new List<CollectionSplittedReport>();
            var destinationReportDto = new TblCollectionReportDto();
            try
            {
                if (request.IsSplittedReceipt)
                {
                    // The split rows are matched on their own PaymentRefNumber. For a child row
                    // written by CreateChildSplittedReportDto, that is the detail's
                    // SplittedPaymentRefNumber and not the parent's reference.
                    splittedCollectionReportsList = await _context.CollectionSplittedReport
                        .Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                        .ToListAsync(cancellationToken)
                        .ConfigureAwait(false);
                    if (!splittedCollectionReportsList.Any())
                    {
                        response.StatusId = ResponseMessage.Failure;
                        response.StatusMessage = "Splitted Payment Reference No. - " + request.PaymentRefNumber +
                                           " - Not Found in splitted table.";
                        return response;
                    }

                    // The same reference must also exist in CollectionReports. That row supplies
                    // provider, currency, reversal, normalisation, assessment, revenue and agency
                    // ids, branch id and created date. The split row supplies the amount, payer,
                    // receipt and bank details.
                    collectionReportsList = await _context.CollectionReports
                        .Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                        .ToListAsync(cancellationToken)
                        .ConfigureAwait(false);

                    if (!collectionReportsList.Any())
                    {
                        response.StatusId = ResponseMessage.Failure;
                        response.StatusMessage = "Splitted Payment Reference No. - " + request.PaymentRefNumber +
                                           " - Not Found in collection report table.";
                        return response;
                    }

                    // Both lists were already checked to be non-empty, so these take the first
                    // row. When several rows share the reference, the others are ignored.
                    var splittedCollectionReportfirst = splittedCollectionReportsList.FirstOrDefault();
                    var collectionreportfirst = collectionReportsList.FirstOrDefault();

                    if (collectionreportfirst != null && splittedCollectionReportfirst != null)
                    {
                        // The parent is looked up in the destination database through the split
                        // row's ParentPaymentRefNumber. Values that exist only there, such as
                        // ApplicationID, Status, town, cheque bank list id, payment method,
                        // channel and provider, are copied from it onto the new row.
                        var destinationParents = await _valmefenRevenueContext.tblCollectionReports.Where(x => x.PaymentRefNumber == splittedCollectionReportfirst.ParentPaymentRefNumber).ToListAsync(cancellationToken)
                            .ConfigureAwait(false);
                        
                        if (!destinationParents.Any())
                        {
                            response.StatusId = ResponseMessage.Failure;
                            response.StatusMessage = "Parent Payment record not found in destination database for " +
                                               splittedCollectionReportfirst.ParentPaymentRefNumber + ".";
                            return response;
                        }

                        var destinationParent = destinationParents.First();

                        // Fields set to null are left empty on the new destination row.
                        // MerchantCode comes from application settings rather than from either
                        // source row, and AmountWords is an empty string. RevenueId and AgencyId
                        // read .Value, so a source row without them throws
                        // InvalidOperationException, which the catch below turns into a failure
                        // message.
                        destinationReportDto = new TblCollectionReportDto
                        {
                            MerchantCode = _appSettings.MerchantCode,

                            ProviderCode = collectionreportfirst.ColProviderCode,
                            ChannelCode = collectionreportfirst.ChannelCode,
                            PaymentRefNumber = request.PaymentRefNumber,

                            CurrencyCode = collectionreportfirst.CurrencyCode,
                            DebitTranID = null,
                            CMUDownloadStatus = null,
                            TaxSmartDownloadStatus = null,
                            Memo = null,
                            OGVASUploadStatus = null,
                            HomeOwnersStatus = null,
                            UploadStatus = null,
                            UsedBy = null,
                            DateUsed = null,
                            ApprovedBy = null,
                            DateApproved = null,
                            Approval = null,
                            ConsultantsDownloadStatus = null,
                            MappingConditionDescription = null,
                            isBreakDown = null,
                            isBulk = null,
                            ReversalID = collectionreportfirst.ReversalId,
                            UpdateMessage = null,
                            RoadTaxTransferStatus = null,

                            NormalisedBy = collectionreportfirst.NormalisedBy,
                            DateNormalised = collectionreportfirst.NormalisedDate,
                            AssessmentNumber = collectionreportfirst.AssessmentNo,
                            ApplicationID = destinationParent.ApplicationID,
                            DateUpdated = null,
                            
                            Amount = splittedCollectionReportfirst.Amount,
                            PayerName = splittedCollectionReportfirst.PayerName,
                            PayerID = splittedCollectionReportfirst.PayerID,
                            PayerAddress = splittedCollectionReportfirst.PayerAddress,
                            
                            DepositSlipNumber = splittedCollectionReportfirst.DepositSlipNumber,
                            TelephoneNumber = splittedCollectionReportfirst.TelephoneNumber,
                            PaymentMethodCode = splittedCollectionReportfirst.PaymentMethodCode,
                            PaymentValueStatusCode = splittedCollectionReportfirst.PaymentValueStatusCode,
                            ValueStatus = splittedCollectionReportfirst.ValueStatus,
                            DateCreated = collectionreportfirst.CreatedDate,
                            CentralDownload = null,
                            ControlNumber = null,
                            PrintedDate = null,
                            PrintedBy = null,
                            GeneratedBy = null,
                            ReceiptDownloadStatus = null,
                            AmountWords = "",
                            Status = destinationParent.Status,
                            PostedBy = splittedCollectionReportfirst.PostedBy,
                            ChequeValueDate = splittedCollectionReportfirst.ValueDate,
                            ReceiptNo = splittedCollectionReportfirst.ReceiptNo,
                            ReceiptDate = splittedCollectionReportfirst.ReceiptDate,
                            ICMAeReceipts = null,
                            EReceiptsDate = splittedCollectionReportfirst.IcmaReceiptDate,
                            EReceipts = splittedCollectionReportfirst.IcmaReceipt,
                            RevenueId = collectionreportfirst.RevenueId.Value,
                            RevenueCode = splittedCollectionReportfirst.RevenueCode,
                            RevenueName = collectionreportfirst.RevenueName,
                            AgencyId = collectionreportfirst.AgencyId.Value,
                            AgencyCode = splittedCollectionReportfirst.AgencyCode,
                            AgencyName = splittedCollectionReportfirst.AgencyName,
                            BankCode = splittedCollectionReportfirst.BankCode,
                            BankName = splittedCollectionReportfirst.BankName,
                            BranchId = collectionreportfirst.BranchId,
                            BranchCode = splittedCollectionReportfirst.BranchCode,
                            BranchName = splittedCollectionReportfirst.BranchName,
                            StationCode = null,
                            TownName = destinationParent.TownName,
                            TownListID = destinationParent.TownListID,
                            DateChequeReturned = destinationParent.DateChequeReturned,
                            ChequeBankCodeName = splittedCollectionReportfirst.ChequeBankName,
                            ChequeBankCodeListID = destinationParent.ChequeBankCodeListID,
                            ChequeNumber = splittedCollectionReportfirst.ChequeNumber,
                            PaymentMethod = destinationParent.PaymentMethod,
                            PaymentDate = splittedCollectionReportfirst.CreatedDate,
                            ChequeStatus = collectionreportfirst.ValueStatus,
                            Channel = destinationParent.Channel,
                            Provider = destinationParent.Provider
                        };
                        // AutoMapper converts the DTO into the destination entity. Which fields
                        // carry over is decided by the mapping configuration.
                        var newDestinationReport = _mapper.Map<tblCollectionReport>(destinationReportDto);

                        // The entity is only tracked as Added until the save. A count above zero
                        // means at least the new row was written.
                        await _valmefenRevenueContext.AddAsync(newDestinationReport, cancellationToken);
                        if (await _valmefenRevenueContext.SaveChangeAsync(cancellationToken) > 0)
                        {
                            return new MessageClass
                            {
                                StatusId = ResponseMessage.Success,
                                StatusMessage =
                                    "Splitted Payment is now available for download locally for - " +
                                    request.PaymentRefNumber + "."
                            };
                        }

                        // The save reported no rows written.
                        return new MessageClass
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unable to process record successfully For :- " +
                                            request.PaymentRefNumber
                        };
                    }

                    // Reached only if either first row came back null despite the non-empty checks
                    // above.
                    return new MessageClass
                    {
                        StatusId = ResponseMessage.Failure,
                        StatusMessage = "Payment not found For Payment Ref. No. :- " + request.PaymentRefNumber
                    };
                }

                // The non-split path needs the payment in both databases. The source must have it
                // in CollectionReports.
                collectionReportsList = await _context.CollectionReports
                    .Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (!collectionReportsList.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = "Payment record not found in source database for " +
                                       request.PaymentRefNumber + ".";
                    return response;
                }

                // The destination must already hold a row with the same reference. This path only
                // updates that row and never inserts one.
                var destinationReports = await _valmefenRevenueContext.tblCollectionReports
                    .Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (!destinationReports.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = "Payment record not found in destination database for " +
                                       request.PaymentRefNumber + ".";
                    return response;
                }

                // When duplicates exist, only the first source row and the first destination row
                // take part.
                var sourceReport = collectionReportsList.First();
                var destinationReport = destinationReports.First();

                // Only payer, revenue, agency, bank, branch and channel fields are copied over.
                // Amount, receipt and payment dates on the destination row keep their existing
                // values.
                destinationReport.PayerName = sourceReport.PayerName;
                destinationReport.PayerID = sourceReport.PayerID;
                destinationReport.PayerAddress = sourceReport.PayerAddress;
                destinationReport.RevenueCode = sourceReport.RevenueCode;
                destinationReport.RevenueId = sourceReport.RevenueId;
                destinationReport.RevenueName = sourceReport.RevenueName;
                destinationReport.AgencyCode = sourceReport.AgencyCode;
                destinationReport.AgencyId = sourceReport.AgencyId;
                destinationReport.AgencyName = sourceReport.AgencyName;
                destinationReport.BankCode = sourceReport.BankCode;
                destinationReport.BankName = sourceReport.BankName;
                destinationReport.BranchCode = sourceReport.BranchCode;
                destinationReport.BranchId = sourceReport.BranchId;
                destinationReport.BranchName = sourceReport.BranchName;
                destinationReport.ChannelCode = sourceReport.ChannelCode;
                // DateTime.Now gives local server time.
                destinationReport.DateUpdated = DateTime.Now;
                // Both download status columns are set to the literal "Pending" on every update,
                // whatever their previous value.
                destinationReport.CentralDownload = "Pending";
                destinationReport.ReceiptDownloadStatus = "Pending";


                // DateUpdated always receives a new timestamp, so the tracked row normally counts
                // as modified even when every copied field already matched.
                if (await _valmefenRevenueContext.SaveChangeAsync(cancellationToken) > 0)
                {
                    return new MessageClass
                    {
                        StatusId = ResponseMessage.Success,
                        StatusMessage = "Modified Payment is now available for download locally for - " +
                                        request.PaymentRefNumber + "."
                    };
                }

                return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = "Unable to process record successfully For :- " + request.PaymentRefNumber
                };
            }
            catch (Exception e)
            {
                // Output is an extension from the shared helpers that produces the message text.
                // Nothing is logged here, unlike in ProcessPaymentSplittingAsync.
                var message = e.Output();
                 return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message
                };
            }
        }
    /// <summary>
    /// Checks run in a fixed order: the reference exists, the amounts add up, the payment was not
    /// split before, every split is positive, and the parent balance is positive. Only then does a
    /// transaction start. For example, source rows totalling 100 with AmountPaid 100 and details of
    /// 60 and 40 pass. Details of 60 and 30 fail the second sum check, and details of 100 and 0
    /// fail the positive-split check.
    /// </summary>
    public async Task<MessageClass> ProcessPaymentSplittingAsync(PaymentSplittingCommand request, CancellationToken cancellationToken)
    {
        var response = new MessageClass();

        try
        {
            // The whole request, including every split detail, is serialised to JSON and logged at
            // information level.
            _logger.LogInformation("Splitted Recxord Received: " + JsonConvert.SerializeObject(request));

            // All source rows with this reference are loaded, because ValidatePaymentAmounts
            // compares their total rather than a single row.
            var collectionReports = await _context.CollectionReports
                .Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            if (!collectionReports.Any())
            {
                return CreateResponse(response, ResponseMessage.Failure, $"Payment Reference No. Not Found {request.PaymentRefNumber}");
            }

            // ValidatePaymentAmounts writes the failure status and message into response itself,
            // so the caller only has to return it.
            if (!ValidatePaymentAmounts(request, collectionReports, response))
            {
                return response;
            }

            // ProcessMainAndSplittedRecordsAsync stores a copy of the parent under the parent's
            // own reference. Any existing split row with this reference therefore means the
            // payment was already split, and a second request is rejected here.
            var splittedReports = await _context.CollectionSplittedReport
                .Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            if (splittedReports.Any())
            {
                return CreateResponse(response, ResponseMessage.Failure, $"Request previously received for Payment Reference No. {request.PaymentRefNumber}");
            }

            // Because this check comes after the duplicate check, a repeated request reports the
            // duplicate message even if its amounts are also invalid.
            if (!ValidateSplittedAmounts(request, response))
            {
                return response;
            }

            // From here on only the first source row is used. A PaymentBalance of exactly zero is
            // rejected as well as a negative one.
            var firstReport = collectionReports.First();
            if (firstReport.PaymentBalance <= 0)
            {
                return CreateResponse(response, ResponseMessage.Failure, $"Payment Balance can't be less than zero for Payment Ref. No. {request.PaymentRefNumber}");
            }

            // The transaction is opened only after every read-only check has passed, so the early
            // returns above never leave one open.
            await _context.BeginTransactionAsync(cancellationToken);

            await ProcessMainAndSplittedRecordsAsync(firstReport, request, cancellationToken);

            // The new split rows and the IsSplitted change are written by the commit, and its row
            // count decides between the success and failure messages.
            return await _context.CommitTransactionAsync(cancellationToken) > 0 ? CreateResponse(response, ResponseMessage.Success, $"Record received successfully for Payment Ref. No. {request.PaymentRefNumber}") :
                CreateResponse(response, ResponseMessage.Failure, $"Unable to process record for Payment Ref. No. {request.PaymentRefNumber}");
        }
        catch (Exception e)
        {
            // Only the exception message goes to the critical log. The response carries the text
            // produced by Output.
            var message = e.Output();
            _logger.LogCritical(e.Message);
            return CreateResponse(response, ResponseMessage.Failure, message);
        }
    }
        #region Helpers
        /// <summary>
        /// Changes the passed instance and returns that same object, so callers can return it
        /// directly.
        /// </summary>
        private MessageClass CreateResponse(MessageClass response, int statusId, string statusMessage)
    {
        response.StatusId = statusId;
        response.StatusMessage = statusMessage;
        return response;
    }
    /// <summary>
    /// Two totals must both equal AmountPaid: the sum of the stored Amount values for the
    /// reference, and the sum of the requested split amounts. Sum on these nullable amounts skips
    /// nulls, so source rows of 70, 30 and a null amount still total 100.
    /// </summary>
    private bool ValidatePaymentAmounts(PaymentSplittingCommand request, List<CollectionReport> collectionReports, MessageClass response)
    {
        var sumCollectionReports = collectionReports.Sum(x => x.Amount);
        if (sumCollectionReports != request.AmountPaid)
        {
            response.StatusId = ResponseMessage.Failure;
            response.StatusMessage = $"Payment Amount {sumCollectionReports} must be equal to the requested amount {request.AmountPaid} for Payment Reference No. {request.PaymentRefNumber}.";
            _logger.LogWarning(response.StatusMessage);
            return false;
        }

        // A detail whose SplitedAmount is null adds nothing here. ValidateSplittedAmounts does not
        // match it either, because comparing null with zero is false, so
        // CreateChildSplittedReportDto stores such a detail with Amount 0.
        var sumRequestedAmount = request.PaymentSplittedDetail.Sum(x => x.SplitedAmount);
        if (sumRequestedAmount != request.AmountPaid)
        {
            response.StatusId = ResponseMessage.Failure;
            response.StatusMessage = $"Request Amount {request.AmountPaid} must be equal to the requested amount details {request.PaymentSplittedDetail.Sum(x => x.SplitedAmount)} for Payment Reference No. {request.PaymentRefNumber}.";
            _logger.LogWarning(response.StatusMessage);
            return false;
        }

        return true;
    }
    private bool ValidateSplittedAmounts(PaymentSplittingCommand request, MessageClass response)
    {
        // Any split amount of zero or less fails the whole request, not just that detail.
        var invalidSplitDetails = request.PaymentSplittedDetail
            .Where(p => p.SplitedAmount <= 0)
            .OrderBy(p => p.PayerName)
            .ToList();

        if (invalidSplitDetails.Any())
        {
            response.StatusId = ResponseMessage.Failure;
            response.StatusMessage = $"Splitted Amount must be greater than Zero for Payment Reference No. {request.PaymentRefNumber}.";
            _logger.LogWarning(response.StatusMessage);
            return false;
        }

        return true;
    }
    /// <summary>
    /// Only adds rows to the context; nothing is saved here. The caller's commit writes one parent
    /// copy plus one child per detail, so two details give three new split rows.
    /// </summary>
    private async Task ProcessMainAndSplittedRecordsAsync(CollectionReport firstReport, PaymentSplittingCommand request, CancellationToken cancellationToken)
        {
            var collectionSplittedReport = CreateSplittedReportDto(firstReport, request);
            var collectionSplitted = _mapper.Map<CollectionSplittedReport>(collectionSplittedReport);
            _context.CollectionSplittedReport.Add(collectionSplitted);

            // firstReport is still tracked by _context from the earlier query, so this flag is
            // saved by the same commit as the split rows.
            firstReport.IsSplitted = true;

            foreach (var item in request.PaymentSplittedDetail)
            {
                var splittedReportDto = CreateChildSplittedReportDto(item, firstReport, request);
                var splittedReport = _mapper.Map<CollectionSplittedReport>(splittedReportDto);
                await _context.CollectionSplittedReport.AddAsync(splittedReport, cancellationToken);
            }
        }
    /// <summary>
    /// Copies the parent payment into the split table under its own reference, and that copy is
    /// what the duplicate check in ProcessPaymentSplittingAsync finds on a later request. PayerID
    /// is taken from PayerUtin, a null Amount becomes 0, and the split date and approver come from
    /// the request. ParentPaymentRefNumber is not assigned here.
    /// </summary>
    private CollectionSplittedReportDto CreateSplittedReportDto(CollectionReport report, PaymentSplittingCommand request)
    {
        return new CollectionSplittedReportDto
        {
            PayerName = report.PayerName,
            Amount = report.Amount ?? 0,
            PayerUtin = report.PayerUtin,
            PayerID = report.PayerUtin,
            PayerAddress = report.PayerAddress,
            MerchantCode = report.MerchantCode,
            ColProviderCode = report.ColProviderCode,
            ChannelCode = report.ChannelCode,
            PaymentRefNumber = report.PaymentRefNumber,
            PaymentDate = report.PaymentDate,
            DepositSlipNumber = report.DepositSlipNumber,
            TelephoneNumber = report.TelephoneNumber,
            PaymentMethodCode = report.PaymentMethodCode,
            PaymentValueStatusCode = report.PaymentValueStatusCode,
            ValueStatus = report.ValueStatus,
            ValueDate = report.ValueDate,
            ReceiptNo = report.ReceiptNo,
            ReceiptDate = report.ReceiptDate,
            IcmaReceipt = report.IcmaReceipt,
            IcmaReceiptDate = report.IcmaReceiptDate,
            RevenueCode = report.RevenueCode,
            RevenueName = report.RevenueName,
            AgencyCode = report.AgencyCode,
            AgencyName = report.AgencyName,
            BankCode = report.BankCode,
            BankName = report.BankName,
            BranchCode = report.BranchCode,
            BranchName = report.BranchName,
            ChequeNumber = report.ChequeNumber,
            ChequeBankCode = report.ChequeBankCode,
            ChequeBankName = report.ChequeBankName,
            PostedBy = report.PostedBy,
            CreatedDate = report.CreatedDate,
            IsReversed = report.IsReversed,
            ReversedDate = report.ReversedDate,
            ReversalId = report.ReversalId,
            SplittedOn = request.ApprovedOn,
            SplittedBy = request.ApprovedBy,
            AssessmentNo = report.AssessmentNo,
            ControlNumber = report.ControlNumber,
            PaymentPeriod = report.PaymentPeriod,
            PlatformCode = report.PlatformCode,
            CurrencyCode = report.CurrencyCode
        };
    }
    /// <summary>
    /// Builds one child row from one detail. Amount, payer and the child's own reference and
    /// receipt numbers come from the detail, and the parent's reference is kept in
    /// ParentPaymentRefNumber. Both receipt dates are set to the approval date. Most other fields
    /// come from the parent, but AssessmentNo and ControlNumber are not copied, unlike in
    /// CreateSplittedReportDto.
    /// </summary>
    private CollectionSplittedReportDto CreateChildSplittedReportDto(PaymentSplittedDetails item, CollectionReport parentReport, PaymentSplittingCommand request)
    {
        return new CollectionSplittedReportDto
        {
            PayerName = item.PayerName,
            Amount = item.SplitedAmount ?? 0,
            PayerUtin = SessionNullChecker.ObjectToString(item.PayerUtin),
            PayerID = SessionNullChecker.ObjectToString(item.PayerUtin),
            PayerAddress = SessionNullChecker.ObjectToString(item.PayerAddress),
            MerchantCode = parentReport.MerchantCode,
            ColProviderCode = parentReport.ColProviderCode,
            ChannelCode = parentReport.ChannelCode,
            PaymentRefNumber = item.SplittedPaymentRefNumber,
            ParentPaymentRefNumber = parentReport.PaymentRefNumber,
            PaymentDate = parentReport.PaymentDate,
            DepositSlipNumber = parentReport.DepositSlipNumber,
            TelephoneNumber = parentReport.TelephoneNumber,
            PaymentMethodCode = parentReport.PaymentMethodCode,
            PaymentValueStatusCode = parentReport.PaymentValueStatusCode,
            ValueStatus = parentReport.ValueStatus,
            ValueDate = parentReport.ValueDate,
            ReceiptNo = item.SplittedReceiptNo,
            ReceiptDate = request.ApprovedOn,
            IcmaReceipt = item.SplittedIcmaReceipt,
            IcmaReceiptDate = request.ApprovedOn,
            RevenueCode = parentReport.RevenueCode,
            RevenueName = parentReport.RevenueName,
            AgencyCode = parentReport.AgencyCode,
            AgencyName = parentReport.AgencyName,
            BankCode = parentReport.BankCode,
            BankName = parentReport.BankName,
            BranchCode = parentReport.BranchCode,
            BranchName = parentReport.BranchName,
            ChequeNumber = parentReport.ChequeNumber,
            ChequeBankCode = parentReport.ChequeBankCode,
            ChequeBankName = parentReport.ChequeBankName,
            PostedBy = parentReport.PostedBy,
            CreatedDate = parentReport.CreatedDate,
            IsReversed = parentReport.IsReversed,
            ReversedDate = parentReport.ReversedDate,
            ReversalId = parentReport.ReversalId,
            SplittedOn = request.ApprovedOn,
            SplittedBy = request.ApprovedBy,
            PaymentPeriod = parentReport.PaymentPeriod,
            PlatformCode = parentReport.PlatformCode,
            CurrencyCode = parentReport.CurrencyCode
        };
    }
    #endregion
    /// <summary>
    /// Inserts one normalisation row for a payment reference, trimming the reference before both
    /// the lookup and the insert. If a row with the trimmed reference already exists, the method
    /// returns the same success message without writing, so repeated calls store only one row. A
    /// null NormalisedDate or PaymentRefNumber throws inside the try block and comes back as a
    /// failure message.
    /// </summary>
    public async Task<MessageClass>
            ProcessNormalizedPayment(CollectionReport request,
                CancellationToken cancellationToken = default)
    {
        try
        {

            // The row is built before the existence check, so a missing NormalisedDate fails the
            // call even when the reference is already stored.
            var transParameter = new CollectionReportNormalisation
            {
                PaymentRefNumber = request.PaymentRefNumber.Trim(),
                PayerName = request.PayerName,
                NormalisedBy = request.NormalisedBy,
                NormalisedDate = request.NormalisedDate.Value, 
                PayerUtin = request.PayerUtin,
                PlatformCode = request.PlatformCode,
                UserId = null,
                FinalUTIN = null,
            };

            // Entity Framework translates Equals into an equality test in the database query.
            // Stored references are trimmed on insert, so the trimmed input is compared with
            // trimmed values.
            if (await _context.CollectionReportNormalisations.AnyAsync(x => x.PaymentRefNumber.Equals(request.PaymentRefNumber.Trim()), cancellationToken))
                return new MessageClass { StatusId = ResponseMessage.Success, StatusMessage = "Record inserted into collection report normalisation table successfully" };

            _context.CollectionReportNormalisations.Add(transParameter);

            // A count above zero means the new normalisation row was written.
            if (await _context.SaveChangeAsync(cancellationToken) > 0)
                return new MessageClass
                {
                    StatusId = ResponseMessage.Success,
                    StatusMessage = "Record inserted into collection report normalisation table successfully"
                };
                // The save reported no rows written.
                return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = "Unable to insert record into collection report normalisation table successfully"
                };
            }
        catch (Exception e)
        {
            // Same handling as PrintReceiptLocalAsync: the Output text is returned as a failure
            // and nothing is logged.
            var message = e.Output();
             return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message
                };
        }

    }
  }
}
