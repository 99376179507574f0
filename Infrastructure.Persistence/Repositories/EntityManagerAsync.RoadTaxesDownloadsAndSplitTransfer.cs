/*
 * Marks road tax records and their transaction details as downloaded to PDMS, and copies a split
 * payment into the collection reports table. The two update methods walk the caller's reference
 * numbers, load rows whose IsDownloadedToPDMS flag is still false, set the flag, save each change
 * separately and build one status entry per outcome in a shared list. The split-transfer method
 * checks three things in order: that split rows exist for the payment reference, that no
 * collection report already has that reference, and that the parent collection report exists. It
 * then builds a CollectionReportsDto from both rows and passes it to InsertIntoCollectionsTable.
 * All three work through the class's _context, and each one returns a failure response from its
 * catch block instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Enums;
using Application.Interfaces;
using Application.Services.Interface;
using Application.ViewModels;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Persistence.RepoBase;
using Infrastructure.Persistence.RepoRequestAndResponse;
using Infrastructure.Shared.Helpers;
using Infrastructure.Shared.Services;
using Microsoft.EntityFrameworkCore;


namespace Infrastructure.Persistence.Repositories
{

    public partial class EntityManagerAsync : IEntityManager
    {

        /// <summary>
        /// Flags one not-yet-downloaded road tax record per transaction reference in
        /// request.collectionReportDetails and reports a status for each reference. With an empty
        /// collection the loop never runs, so the response comes back with Data, Succeeded and
        /// Message never assigned.
        /// </summary>
        public async Task<Response<UpdateRoadTaxesDownloadedResponse>> UpdateAllRoadTaxesDownloaded(UpdateAllRoadTaxesDownloadedCommand request, CancellationToken cancellationToken)
        {

            var resp = new Response<UpdateRoadTaxesDownloadedResponse>();
            var miscresponse = new UpdateRoadTaxesDownloadedResponse();
            var roadTaxes = new RoadTaxesUpdate();
            var roadTaxesList = new List<RoadTaxesUpdate>();

            var message = string.Empty;

            try
            {
                // Each reference is handled on its own and saved on its own, so a failure on one
                // reference does not roll back earlier ones. Because Succeeded and Message are
                // overwritten on every pass, after the loop they describe only the last reference;
                // the per-reference results are in the list.
                foreach (var road in request.collectionReportDetails)
                {
                    roadTaxes = new RoadTaxesUpdate();
                    // Filtering on IsDownloadedToPDMS == false means a reference that was already
                    // flagged by an earlier call counts as not found, so repeating a request
                    // reports -1 for references that were done before.
                    var getRoadTaxesRecordDetails  = await _context.RoadTaxesRecords.Where(x => x.TransactionRefNo == road.TransactionRefNo && x.IsDownloadedToPDMS == false).ToListAsync(cancellationToken).ConfigureAwait(false);
                    if (!getRoadTaxesRecordDetails.Any())
                    {
                        resp.Succeeded = false;
                        resp.Message = "One or more Transaction Reference No. Not Found.";

                        roadTaxes.StatusMessage = "Transaction Reference No. Not Found.";
                        roadTaxes.StatusId = -1;
                        roadTaxes.ReferenceNumber = road.TransactionRefNo;
                        roadTaxesList.Add(roadTaxes);
                        // A new wrapper is created each time, but it always points at the same
                        // roadTaxesList, so resp.Data ends up holding every entry added so far.
                        // For example, with references A (missing) and B (saved), the final list
                        // has A with -1 and B with 1.
                        miscresponse = new UpdateRoadTaxesDownloadedResponse
                        {
                            roadTaxesUpdate = roadTaxesList
                        };
                        resp.Data = miscresponse;
                        continue;
                    }
                    // Only the first matching row is flagged, even if several undownloaded rows
                    // share the reference; any others stay false and will match again on the next
                    // call.
                    var existRecord = getRoadTaxesRecordDetails?.FirstOrDefault();
                    if (existRecord != null)
                    {
                        existRecord.IsDownloadedToPDMS = true;
                        // The save uses a new CancellationToken rather than the method's
                        // cancellationToken parameter, so cancelling the request does not cancel
                        // this save. A positive result from SaveChangeAsync is taken as success
                        // and produces status 1; any other result produces status -1.
                        if (await _context.SaveChangeAsync(new CancellationToken()) > 0)
                        {
                            resp.Succeeded = true;
                            resp.Message = "Record updated successfully.";
                            // update for a successful transaction
                            roadTaxes.StatusMessage = "Record updated successfully.";
                            roadTaxes.StatusId = 1;
                            roadTaxes.ReferenceNumber = road.TransactionRefNo;
                            roadTaxesList.Add(roadTaxes);
                            miscresponse = new UpdateRoadTaxesDownloadedResponse
                            {
                                roadTaxesUpdate = roadTaxesList
                            };
                            resp.Data = miscresponse;
                        }
                        else
                        {
                            resp.Succeeded = false;
                            resp.Message = "Unable to update record.";
                            // update for a failed transaction
                            roadTaxes.StatusMessage = "Unable to update record";
                            roadTaxes.StatusId = -1;
                            roadTaxes.ReferenceNumber = road.TransactionRefNo;
                            roadTaxesList.Add(roadTaxes);
                            miscresponse = new UpdateRoadTaxesDownloadedResponse
                            {
                                roadTaxesUpdate = roadTaxesList
                            };
                            resp.Data = miscresponse;
                        }
                    }
                    
                }
                return resp;
            }
            catch (Exception ex)
            {
                // The message comes from the Output extension on the exception. Data is set to
                // null, so status entries gathered before the exception are not returned.
                message = ex.Output();
                resp.Succeeded = false;
                resp.Message = message;
                resp.Data = null;
                return resp;
            }
        }

        /// <summary>
        /// Works like UpdateAllRoadTaxesDownloaded but against RoadTaxesTransactionDetail, matching
        /// on ProductTransactionRefNo. The main difference is that every undownloaded row for a
        /// reference is flagged, not just the first.
        /// </summary>
        public async Task<Response<UpdateRoadTaxesDetailsDownloadedResponse>> UpdateAllRoadTaxesDetailsDownloaded(UpdateAllRoadTaxesDetailsDownloadedCommand request, CancellationToken cancellationToken)
        {

            var resp = new Response<UpdateRoadTaxesDetailsDownloadedResponse>();
            var roadTaxesDetails = new RoadTaxesDetailsUpdate();
            var roadTaxesDetailsList = new List<RoadTaxesDetailsUpdate>();


            var miscresponse = new UpdateRoadTaxesDetailsDownloadedResponse();

            try
            {
                foreach (var roadDetails in request.collectionReportDetails)
                {
                    roadTaxesDetails = new RoadTaxesDetailsUpdate();
                    // The filter on IsDownloadedToPDMS == false again makes already-flagged rows
                    // look missing, so a reference whose rows were all flagged earlier is reported
                    // as not found with status -1.
                    var getRoadTaxesTransactionDetails = await _context.RoadTaxesTransactionDetail.Where(x => x.TransactionRefNo == roadDetails.ProductTransactionRefNo && x.IsDownloadedToPDMS == false).ToListAsync(cancellationToken).ConfigureAwait(false);
                    if (!getRoadTaxesTransactionDetails.Any())
                    {
                        resp.Succeeded = false;
                        resp.Message = "Product Transaction Ref. No. Not Found.";
                        roadTaxesDetails.StatusMessage = "Product Transaction Ref. No. Not Found.";
                        roadTaxesDetails.StatusId = -1;
                        roadTaxesDetails.ReferenceNumber = roadDetails.ProductTransactionRefNo;
                        roadTaxesDetailsList.Add(roadTaxesDetails);
                        miscresponse = new UpdateRoadTaxesDetailsDownloadedResponse
                        {
                            roadTaxesDetailsUpdate = roadTaxesDetailsList
                        };
                        resp.Data = miscresponse;
                        continue;
                    }

                    // After the empty case returns through continue above, this condition always
                    // holds.
                    if (getRoadTaxesTransactionDetails.Any())
                    {
                        // Each matching row gets its own save and its own status entry, so one
                        // reference can produce several entries. For example, three undownloaded
                        // rows under reference P give three entries, each carrying P, and one save
                        // per row.
                        foreach (var existRecord in getRoadTaxesTransactionDetails)
                        {
                            roadTaxesDetails = new RoadTaxesDetailsUpdate();
                            existRecord.IsDownloadedToPDMS = true;
                            // As in the record update, the save runs with a fresh
                            // CancellationToken instead of the caller's. A positive result is
                            // treated as a successful update of that row.
                            if (await _context.SaveChangeAsync(new CancellationToken()) > 0)
                            {
                                resp.Succeeded = true;
                                resp.Message = "Record updated successfully.";
                                // update for a successful transaction
                                roadTaxesDetails.StatusMessage = "Record updated successfully.";
                                roadTaxesDetails.StatusId = 1;
                                roadTaxesDetails.ReferenceNumber = roadDetails.ProductTransactionRefNo;
                                roadTaxesDetailsList.Add(roadTaxesDetails);
                                miscresponse = new UpdateRoadTaxesDetailsDownloadedResponse
                                {
                                    roadTaxesDetailsUpdate = roadTaxesDetailsList
                                };
                                resp.Data = miscresponse;
                            }
                            else
                            {
                                resp.Succeeded = false;
                                resp.Message = "Unable to update record.";
                                // update for a failed transaction
                                roadTaxesDetails.StatusMessage = "Product Transaction Ref. No. Not Found.";
                                roadTaxesDetails.StatusId = -1;
                                roadTaxesDetails.ReferenceNumber = roadDetails.ProductTransactionRefNo;
                                roadTaxesDetailsList.Add(roadTaxesDetails);
                                miscresponse = new UpdateRoadTaxesDetailsDownloadedResponse
                                {
                                    roadTaxesDetailsUpdate = roadTaxesDetailsList
                                };
                                resp.Data = miscresponse;
                            }

                        }
                    }
                }
                // Succeeded and Message reflect only the last row saved or the last reference not
                // found. The list in Data holds the outcome of every row and every missing
                // reference.
                return resp;
            }
            catch (Exception ex)
            {
                // Any exception replaces the whole result: Data becomes null and Message carries
                // the text from the Output extension.
                var message = ex.Output();
                resp.Succeeded = false;
                resp.Message = message;
                resp.Data = null;
                return resp;
            }
        }


        /// <summary>
        /// Copies a split payment into CollectionReports under its own payment reference, using the
        /// parent payment's collection report for provider, channel, revenue, agency and branch
        /// values. Each early exit returns a Failure MessageClass that names the reference it
        /// failed on.
        /// </summary>
        public async Task<MessageClass> SendSplittedRecordToCollectionReportTableAsync(SendSplittedRecordCommand request, CancellationToken cancellationToken)
        {
            var response = new MessageClass();
            List<CollectionReport> collectionReportObj = new List<CollectionReport>();

            CollectionReportsDto requestObj = new();
            var message = string.Empty;

            try
            {

                // Several split rows may share the reference, but only the first one is used later
                // to fill the new record and is the only one marked as sent.
                var splittedCollectionReportsList = await _context.CollectionSplittedReport.Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync(cancellationToken).ConfigureAwait(false);



                if (!splittedCollectionReportsList.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = $"Splitted Payment Reference No. - {request.PaymentRefNumber} - Not Found.";
                    return response;
                }

                // This is a guard against inserting twice. Once a call succeeds, CollectionReports
                // contains a row with this PaymentRefNumber, so a second call with the same
                // reference stops here and reports that it was previously received.
                collectionReportObj = await _context.CollectionReports.Where(x => x.PaymentRefNumber == request.PaymentRefNumber)
                    .ToListAsync(cancellationToken).ConfigureAwait(false);

                if (collectionReportObj.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = $"Request previously received for Splitted Payment Reference No. {request.PaymentRefNumber}.";
                    return response;
                }

                var splittedCollectionReportfirst = splittedCollectionReportsList.FirstOrDefault();

                // The parent lookup uses the first split row's ParentPaymentRefNumber. If
                // CollectionReports holds several rows for the parent, only the first is used as
                // the source of the inherited fields.
                collectionReportObj = await _context.CollectionReports.Where(x => x.PaymentRefNumber == splittedCollectionReportfirst.ParentPaymentRefNumber)
                  .ToListAsync(cancellationToken).ConfigureAwait(false);

                if (!collectionReportObj.Any())
                {
                    response.StatusId = ResponseMessage.Failure;
                    response.StatusMessage = $"Parent Payment Reference No. - {splittedCollectionReportfirst.ParentPaymentRefNumber} - Not Found.";
                    return response;
                }
                var existRecordForPayment = collectionReportObj.FirstOrDefault();

                if (existRecordForPayment != null)
                {
                    // Fields that describe the payer, amounts, dates, bank and receipt come from
                    // the split row, while ColProviderCode, ChannelCode, RevenueId, RevenueName,
                    // AgencyId and BranchId come from the parent report. RevenueId.Value and
                    // AgencyId.Value throw InvalidOperationException when the parent's value is
                    // null, and the catch below turns that into a Failure response. Balance starts
                    // equal to the split Amount, IsSplitted is true and CurrencyCode is fixed to
                    // "NGN".
                    requestObj= new CollectionReportsDto
                    {
                        MerchantCode = _appSettings.MerchantCode,
                        ColProviderCode = existRecordForPayment.ColProviderCode,
                        ChannelCode = existRecordForPayment.ChannelCode,
                        PaymentRefNumber = request.PaymentRefNumber,
                        PaymentDate = splittedCollectionReportfirst.CreatedDate,
                        Amount = splittedCollectionReportfirst.Amount,
                        PayerName = splittedCollectionReportfirst.PayerName,
                        PayerID = splittedCollectionReportfirst.PayerID,
                        PayerAddress = splittedCollectionReportfirst.PayerAddress,
                        DepositSlipNumber = splittedCollectionReportfirst.DepositSlipNumber,
                        TelephoneNumber = splittedCollectionReportfirst.TelephoneNumber,
                        PaymentMethodCode = splittedCollectionReportfirst.PaymentMethodCode,
                        PaymentValueStatusCode = splittedCollectionReportfirst.PaymentValueStatusCode,
                        ValueStatus = splittedCollectionReportfirst.ValueStatus,
                        ValueDate = splittedCollectionReportfirst.ValueDate,
                        ReceiptNo = splittedCollectionReportfirst.ReceiptNo,
                        ReceiptDate = splittedCollectionReportfirst.ReceiptDate,
                        IcmaReceipt = splittedCollectionReportfirst.IcmaReceipt,
                        IcmaReceiptDate = splittedCollectionReportfirst.IcmaReceiptDate,
                        RevenueId = existRecordForPayment.RevenueId.Value,
                        RevenueCode = splittedCollectionReportfirst.RevenueCode,
                        RevenueName = existRecordForPayment.RevenueName,
                        AgencyId = existRecordForPayment.AgencyId.Value,
                        AgencyCode = splittedCollectionReportfirst.AgencyCode,
                        AgencyName = splittedCollectionReportfirst.AgencyName,
                        BankCode = splittedCollectionReportfirst.BankCode,
                        BankName = splittedCollectionReportfirst.BankName,
                        BranchId = existRecordForPayment.BranchId,
                        BranchCode = splittedCollectionReportfirst.BranchCode,
                        BranchName = splittedCollectionReportfirst.BranchName,
                        ChequeNumber = splittedCollectionReportfirst.ChequeNumber,
                        ChequeBankCode = splittedCollectionReportfirst.ChequeBankCode,
                        ChequeBankName = splittedCollectionReportfirst.ChequeBankName,
                        PostedBy = splittedCollectionReportfirst.PostedBy,
                        CreatedDate = splittedCollectionReportfirst.CreatedDate,
                        IsReversed = splittedCollectionReportfirst.IsReversed,
                        ReversedDate = splittedCollectionReportfirst.ReversedDate,
                        ReversalId = null,
                        TransactionReference = splittedCollectionReportfirst.TransactionReference,
                        AssessmentNo = splittedCollectionReportfirst.AssessmentNo,
                        ControlNumber = splittedCollectionReportfirst.ControlNumber,
                        PaymentPeriod = splittedCollectionReportfirst.PaymentPeriod,
                        Exception = null,
                        IsModified = false,
                        IsUsed = false,
                        IsSplitted = true,
                        PayerUtin = splittedCollectionReportfirst.PayerUtin,
                        NormalisedBy = splittedCollectionReportfirst.NormalisedBy,
                        NormalisedDate = splittedCollectionReportfirst.NormalisedDate,
                        UserId = null,
                        PlatformCode = splittedCollectionReportfirst.PlatformCode,
                        Balance = splittedCollectionReportfirst.Amount,
                        StateCode = null,
                        IsPaymentPeriodSplitted = false,
                        IsPushedToPlatformOwner = false,
                        FinalUTIN = null,
                        CurrencyCode = "NGN",
                        IsDateExtended = false,
                    };

                    // The returned MessageClass's IsSuccessful value decides the outcome. When
                    // insertion fails, the split row is left unmarked, so the same reference can
                    // be sent again.
                    response = await InsertIntoCollectionsTable(null, requestObj, cancellationToken);
                    if (response.IsSuccessful)
                    {
                        // Only the first split row is marked as sent, and this change is saved
                        // after the collection report has been inserted.
                        splittedCollectionReportfirst.SentToCollectionReport = true;
                        await _context.SaveChangeAsync(cancellationToken);
                        return new MessageClass
                        {
                            StatusId = ResponseMessage.Success,
                            StatusMessage = $"Record process successfully For :- {request.PaymentRefNumber}"
                        };
                    }
                    return new MessageClass
                    {
                        StatusId = ResponseMessage.Failure,
                        StatusMessage = $"Unable to process record successfully For :- {request.PaymentRefNumber}"
                    };
                }
                return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = $"Payment Balance can't be less than zero For Payment Ref. No. :- {request.PaymentRefNumber}"
                };
                
            }
            catch (Exception ex)
            {
                message = ex.Output();
                // Any exception, including the null Value reads above, returns Failure with the
                // exception's Output text as the status message.
                return new MessageClass
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message
                };
            }
        }

    }

}
