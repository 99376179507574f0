/*
 * Splits one recorded payment into several payer shares inside a single database transaction. The
 * method loads every collection report carrying the requested payment reference, then runs a fixed
 * chain of checks: the reports' total must equal AmountPaid, the split amounts must add up to
 * AmountPaid, no split rows may already exist for that reference, and every split amount must be
 * positive. When all checks pass and the first report has a positive balance, it stages a copy of
 * that report plus one row per share, flags the report as split, and commits. Each outcome,
 * including an exception, comes back as a MessageClass with a status and text rather than as a
 * thrown error.
 */
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Interfaces;
using AutoMapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {

        /// <summary>
        /// Returns Success only after a commit that reports written rows; every other path returns
        /// Failure with a message that names the payment reference.
        /// </summary>
        public async Task<MessageClass> ingestPaymentSplitting(PaymentSplittingCommand request, CancellationToken cancellationToken)
        {
            MessageClass message = new MessageClass();

            List<CollectionReport> collectionReports = new List<CollectionReport>();
            try
            {
                // The transaction is opened before any read, so the lookups, the new rows and the
                // IsSplitted flag all belong to one unit that is ended by either the commit below
                // or the rollback in the catch block.
                await _context.BeginTransactionAsync(cancellationToken);
                // Several reports may share one reference; all of them count toward the total
                // checked next, but only the first one is copied and flagged later.
                collectionReports = await _context.CollectionReports.Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync(cancellationToken).ConfigureAwait(false);
                if (collectionReports.Any())
                {
                    // Example: two reports of 600 and 400 sum to 1000, so a request with
                    // AmountPaid 1000 passes, while AmountPaid 900 stops here.
                    if (collectionReports.Sum(x => x.Amount) != request.AmountPaid)
                    {
                        message.StatusId = ResponseMessage.Failure;
                        message.StatusMessage = $"Payment Amount {collectionReports.Sum(x => x.Amount)} must be equal to the requested amount {request.AmountPaid} for Payment Reference No. Found {request.PaymentRefNumber}.";
                        return message;
                    }
                    else
                    {
                        // The shares must add back to the same figure: for AmountPaid 1000, splits
                        // of 700 and 300 pass, while 700 and 200 fail.
                        if (request.PaymentSplittedDetail.Sum(x => x.SplitedAmount) != request.AmountPaid)
                        {
                            message.StatusId = ResponseMessage.Failure;
                            message.StatusMessage = $"Request Amount {request.AmountPaid} must be equal to the requested amount details {request.PaymentSplittedDetail.Sum(x => x.SplitedAmount)} for Payment Reference No. Found {request.PaymentRefNumber}.";
                            return message;
                        }
                        // A successful run writes a copy row whose PaymentRefNumber equals the
                        // request's reference, so a second request for the same reference finds
                        // that row here and is refused.
                        var existingSplits = await _context.CollectionSplittedReport.Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync(cancellationToken).ConfigureAwait(false);
                        if (existingSplits.Any())
                        {
                            message.StatusId = ResponseMessage.Failure;
                            message.StatusMessage = $"Request previously received for Payment Reference No. {request.PaymentRefNumber}. ";
                            return message;
                        }
                        // The in-memory details are wrapped as a queryable only for the check
                        // below, which is still needed after the sum check: shares of 1200 and
                        // -200 also total 1000.
                        IQueryable<PaymentSplittedDetails> splitDetails = request.PaymentSplittedDetail.AsQueryable();
                        // A missing SplitedAmount counts as 0, so it is refused here too.
                        if (splitDetails.Where(p => (p.SplitedAmount ?? 0) <= 0).OrderBy(p => p.PayerName).ToList().Any())
                        {
                            message.StatusId = ResponseMessage.Failure;
                            message.StatusMessage = $"Splitted Amount must be greater than Zero for Payment Reference No. {request.PaymentRefNumber}. ";
                            return message;
                        }
                        // Only this first report supplies the copied fields and its own Amount,
                        // even when several reports matched the reference.
                        var originalReport = collectionReports.FirstOrDefault();
                        // A balance of zero, a negative balance or a null balance skips this block
                        // and falls through to the failure message after it.
                        if (originalReport != null && originalReport.PaymentBalance > 0)
                        {
                            // The copy keeps the original reference and has no
                            // ParentPaymentRefNumber, while SplittedOn and SplittedBy record the
                            // request's approval.
                            var splittedReport = new CollectionSplittedReportDto
                            {
                                PayerName = originalReport.PayerName,
                                Amount = originalReport.Amount ?? 0,
                                PayerUtin = originalReport.PayerUtin,
                                PayerID = originalReport.PayerUtin,
                                PayerAddress = originalReport.PayerAddress,
                                MerchantCode = originalReport?.MerchantCode,
                                ColProviderCode = originalReport.ColProviderCode,
                                ChannelCode = originalReport.ChannelCode,
                                PaymentRefNumber = originalReport.PaymentRefNumber,
                                PaymentDate = originalReport.PaymentDate,
                                DepositSlipNumber = originalReport.DepositSlipNumber,
                                TelephoneNumber = originalReport.TelephoneNumber,
                                PaymentMethodCode = originalReport.PaymentMethodCode,
                                PaymentValueStatusCode = originalReport.PaymentValueStatusCode,
                                ValueStatus = originalReport.ValueStatus,
                                ValueDate = originalReport.ValueDate,

                                ReceiptNo = originalReport.ReceiptNo,
                                ReceiptDate = originalReport.ReceiptDate,
                                IcmaReceipt = originalReport.IcmaReceipt,
                                IcmaReceiptDate = originalReport.IcmaReceiptDate,

                                RevenueCode = originalReport.RevenueCode,
                                RevenueName = originalReport.RevenueName,
                                AgencyCode = originalReport.AgencyCode,
                                AgencyName = originalReport.AgencyName,
                                BankCode = originalReport.BankCode,
                                BankName = originalReport.BankName,
                                BranchCode = originalReport.BranchCode,
                                BranchName = originalReport.BranchName,
                                ChequeNumber = originalReport.ChequeNumber,
                                ChequeBankCode = originalReport.ChequeBankCode,
                                ChequeBankName = originalReport.ChequeBankName,

                                PostedBy = originalReport.PostedBy,
                                CreatedDate = originalReport.CreatedDate,
                                IsReversed = originalReport.IsReversed,
                                ReversedDate = originalReport.ReversedDate,
                                ReversalId = originalReport.ReversalId,

                                SplittedOn = request.ApprovedOn,
                                SplittedBy = request.ApprovedBy,
                                AssessmentNo = originalReport.AssessmentNo,
                                ControlNumber = originalReport.ControlNumber,

                                PaymentPeriod = originalReport.PaymentPeriod,
                                PlatformCode = originalReport.PlatformCode,
                                CurrencyCode = originalReport.CurrencyCode,
                            };
                            // Add only stages the mapped entity in the change tracker; nothing is
                            // written until the commit.
                            var originalCopy = _mapper.Map<CollectionSplittedReport>(splittedReport);
                            _context.CollectionSplittedReport.Add(originalCopy);

                            // originalReport came from a tracked query, so this flag is saved by the same
                            // commit as the new rows.
                            originalReport.IsSplitted = true;
                            // Each detail becomes its own row, so N details produce N share rows
                            // next to the single copy.
                            foreach (var split in request.PaymentSplittedDetail)
                            {
                                // Share rows take payer identity, amount, reference and receipt
                                // numbers from the detail, link back through
                                // ParentPaymentRefNumber, date both receipts with ApprovedOn, and
                                // copy bank, revenue, agency and cheque fields from the first
                                // report. Unlike the copy, they set no AssessmentNo or
                                // ControlNumber.
                                var shareReport = new CollectionSplittedReportDto
                                {
                                    PayerName = split.PayerName,
                                    Amount = split.SplitedAmount ?? 0,
                                    PayerUtin = SessionNullChecker.ObjectToString(split.PayerUtin),
                                    PayerID = SessionNullChecker.ObjectToString(split.PayerUtin),
                                    PayerAddress = SessionNullChecker.ObjectToString(split.PayerAddress),
                                    MerchantCode = originalReport?.MerchantCode,
                                    ColProviderCode = originalReport.ColProviderCode,
                                    ChannelCode = originalReport.ChannelCode,
                                    PaymentRefNumber = split.SplittedPaymentRefNumber,
                                    ParentPaymentRefNumber = originalReport.PaymentRefNumber,
                                    PaymentDate = originalReport.PaymentDate,
                                    DepositSlipNumber = originalReport.DepositSlipNumber,
                                    TelephoneNumber = originalReport.TelephoneNumber,
                                    PaymentMethodCode = originalReport.PaymentMethodCode,
                                    PaymentValueStatusCode = originalReport.PaymentValueStatusCode,
                                    ValueStatus = originalReport.ValueStatus,
                                    ValueDate = originalReport.ValueDate,

                                    ReceiptNo = split.SplittedReceiptNo,
                                    ReceiptDate = request.ApprovedOn,
                                    IcmaReceipt = split.SplittedIcmaReceipt,
                                    IcmaReceiptDate = request.ApprovedOn,

                                    RevenueCode = originalReport.RevenueCode,
                                    RevenueName = originalReport.RevenueName,
                                    AgencyCode = originalReport.AgencyCode,
                                    AgencyName = originalReport.AgencyName,
                                    BankCode = originalReport.BankCode,
                                    BankName = originalReport.BankName,
                                    BranchCode = originalReport.BranchCode,
                                    BranchName = originalReport.BranchName,
                                    ChequeNumber = originalReport.ChequeNumber,
                                    ChequeBankCode = originalReport.ChequeBankCode,
                                    ChequeBankName = originalReport.ChequeBankName,

                                    PostedBy = originalReport.PostedBy,
                                    CreatedDate = originalReport.CreatedDate,
                                    IsReversed = originalReport.IsReversed,
                                    ReversedDate = originalReport.ReversedDate,
                                    ReversalId = originalReport.ReversalId,

                                    SplittedOn = request.ApprovedOn,
                                    SplittedBy = request.ApprovedBy,

                                    PaymentPeriod = originalReport.PaymentPeriod,
                                    PlatformCode = originalReport.PlatformCode,
                                    CurrencyCode = originalReport.CurrencyCode,
                                };
                                // The same mapping as the copy turns each share DTO into an entity
                                // before it is staged.
                                var shareRow = _mapper.Map<CollectionSplittedReport>(shareReport);
                                await _context.CollectionSplittedReport.AddAsync(shareRow);
                            }

                            // Example: with two shares, the commit inserts three rows and updates
                            // the flagged report, so a positive count marks success.
                            if (await _context.CommitTransactionAsync(cancellationToken) > 0)
                            {
                                message.StatusId = ResponseMessage.Success;
                                message.StatusMessage = $"Record received successfully For :- {request.PaymentRefNumber}";
                                return message;
                            }
                            // Reached when the commit reports no written rows.
                            message.StatusId = ResponseMessage.Failure;
                            message.StatusMessage = $"Unable to process record successfully For :- {request.PaymentRefNumber}";
                            return message;
                        }
                        // Reached when the first report's balance is not above zero; no rows have
                        // been staged on this path.
                        message.StatusId = ResponseMessage.Failure;
                        message.StatusMessage = $"Payment Balance can't be less than zero For Payment Ref. No. :- {request.PaymentRefNumber}";
                        return message;
                    }
                }
                // Reached only when no collection report matches the reference.
                message.StatusId = ResponseMessage.Failure;
                message.StatusMessage = "Payment Reference No. Not Found " + request.PaymentRefNumber;
            }
            catch (Exception ex)
            {
                // Any exception in the block, including cancellation, ends here; the status text
                // is built by ex.Output(), and the rollback then discards everything staged in the
                // open transaction.
                message.StatusId = ResponseMessage.Failure;
                message.StatusMessage = ex.Output();
                await _context.RollbackTransactionAsync(cancellationToken);
            }
            // Only the not-found path and the exception path reach this return, because every
            // other branch returns earlier.
            return message;

        }
    }
}
