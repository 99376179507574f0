/*
 * Records payments and credit-note or assessment entries as CollectionReport rows in the
 * collections ledger, forwards some saved payments to an external normalization service, and lists
 * recent payments that still await a push to the payers ledger. ProcessPaymentNotification and
 * InsertIntoCollectionsTable either build the row from a command, after checking its agency,
 * revenue, bank and branch codes against lookup tables, or map a supplied DTO as given. When a
 * payment with a payer UTIN has been saved, ProcessPaymentNotification calls
 * ProcessNormalizedPayment and, for the configured PAYERevenueCode,
 * SendPaymentToNormalizationDatabase. All three write methods catch every exception and return a
 * failure MessageClass instead of throwing. They share _context and _appSettings, which supplies
 * MerchantCode, ReceiptPrefixValue and PAYERevenueCode.
 */
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Exceptions;
using Application.Filters;
using Application.Interfaces;
using Application.Interfaces.Repositories;
using Application.Models.Collections;
using Application.Models.Platform;
using Application.Models.RRRGenerationRequest;
using Application.Queries;
using Application.Validators;
using AutoMapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Persistence.DbCommon;
using Infrastructure.Shared.ApiNegotiator;
using Infrastructure.Shared.CustomExceptions;
using Infrastructure.Shared.Helpers;
using Infrastructure.Shared.Models.Platform;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Turns a saved CollectionReport into a PaymentNormalizationRequest and posts it over
        /// HTTP. The outcome is reported in a MessageClass rather than thrown, so callers must read
        /// StatusId to learn whether the post worked.
        /// </summary>
        public async Task<MessageClass> SendPaymentToNormalizationDatabase(CollectionReport request, CancellationToken cancellationToken = default)
        {
            try
            {
                // The request is built as already approved by a fixed system name, with the
                // report's CreatedDate as both the requested and approved date. PayerName fills
                // both PayerName and PaymentName, and a null Amount becomes 0.00. A new
                // TransactionId is generated on every call, so posting the same report twice gives
                // two requests with different ids.
                var newEntry = new PaymentNormalizationRequest()
                {
                    PayerUtin = request.PayerUtin,
                    PayerName = request.PayerName,
                    PaymentAmount = request.Amount ?? 0.00m,
                    PaymentName = request.PayerName,
                    PaymentDate = request.PaymentDate,
                    RevenueName = request.RevenueName,
                    RequestedBy = "Payment Online System Admin",
                    RequestedDate = request.CreatedDate,
                    IsApproved = true,
                    IsApprovedBy = "Payment Online System Admin",
                    PayerType = 2,
                    ApprovedBy = "Payment Online System Admin",
                    ApprovedDate = request.CreatedDate,
                    TransactionId = Guid.NewGuid()
                };

                // The target URL is the configured PaymentNormalizationBaseUrl followed by the
                // AppConstants path. The reply is read as a Response<string>.
                var result = await _genericHttpClientHandlerService.PostAsync<PaymentNormalizationRequest, Response<string>>(_appSettings.PaymentNormalizationBaseUrl + AppConstants.PostPaymentInPaymentNormalizationMethod, newEntry, "", null);

                // A null reply, meaning nothing could be read back, is treated as a failure.
                if (result == null)
                {
                    return new MessageClass()
                    {
                        StatusId = ResponseMessage.Failure,
                        StatusMessage = $"Service return this error - {result}",
                    };
                }

                // The service answered but reported failure, so its own Message is passed back to
                // the caller unchanged.
                if (result != null && result.Succeeded == false)
                {
                    return new MessageClass()
                    {
                        StatusId = ResponseMessage.Failure,
                        StatusMessage = result.Message,
                    };
                }
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Success,
                    StatusMessage = $"Record inserted into payment normalization request table successfully",
                };

            }
            catch (Exception ex)
            {
                // Any exception, such as a network or serialization error, becomes a failure whose
                // text comes from the Output extension.
                var message = ex.Output();
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message,
                };
            }
        }
        /// <summary>
        /// Stores one payment notification as a CollectionReport and then triggers the
        /// normalization steps. It returns Success only when the save reports at least one affected
        /// row. Validation failures, duplicate references, a zero save count and exceptions all
        /// come back as Failure with a reason.
        /// </summary>
        public async Task<MessageClass> ProcessPaymentNotification(PaymentNofificationCommand request, CollectionReportsDto collectionReportsDto = null, CancellationToken cancellationToken = default)
        {
            // Starts as an empty entity and is replaced in either branch before anything is saved.
            CollectionReport transParameter = new CollectionReport();

            try
            {
                var collectionDetails = request.CollectionReportDetails;
                string payerId = string.Empty;
                string receiptNo = string.Empty;
                string formedPaymentRef = string.Empty;

                // These default to the current local time and today's date. A PaymentDate on the
                // request overrides both further down.
                var paymentDate = DateTime.Now;
                var strPaymentDate = DateTime.Today.ToString("dd-MM-yyyy");
                // Gives a 14-digit stamp with a 12-hour clock field ("hh"), built with invariant
                // culture so the digits do not depend on the server's locale.
                var strFullDate = DateTime.Now.ToString("ddMMyyyyhhmmss", DateTimeFormatInfo.InvariantInfo);

                // One generated number serves two uses: the whole value goes into a generated
                // receipt number, and its tail goes into a generated payment reference.
                var newReceiptNo = GetDigitRandomNumbers();

                // Keeps everything after the first five elements. If newReceiptNo were
                // "1234567890", actualReceiptPart would be "67890".
                var actualReceiptPart = string.Join("", newReceiptNo.Skip(5));
                // Reverses the configured merchant code character by character, so "MRC01" becomes
                // "10CRM".
                var merchantReversed = new String(_appSettings.MerchantCode.Reverse().ToArray());
                // A blank platform code is replaced with "DRATETRA". That value is stored on the
                // record and also shortened into the generated reference.
                var platFormCode = string.IsNullOrWhiteSpace(collectionDetails?.PlatformCode) ? "DRATETRA" : collectionDetails.PlatformCode;

                // The field-by-field path, with its code checks and duplicate checks, runs only
                // when details are present and no DTO was passed. Whenever a DTO is supplied, it
                // is mapped and saved as it is, even if details are also present.
                if (collectionDetails != null && collectionReportsDto == null)
                {

                    // The four lookups run in a fixed order: agency, revenue, bank, branch. The
                    // first code that is not found ends the call, so the message names only that
                    // one code. Each lookup is a synchronous first-match query.
                    var agecyDetail = _context.CollectionAgencys.FirstOrDefault(x => x.AgencyCode == collectionDetails.AgencyCode);
                    if (agecyDetail == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Agency Code Detected for Agency Code : " + collectionDetails.AgencyCode,
                        };
                    }

                    var revenueDetail = _context.CollectionRevenues.FirstOrDefault(x => x.RevenueCode == collectionDetails.RevenueCode);
                    if (revenueDetail == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Revenue Code Detected for Revenue Code : " + collectionDetails.RevenueCode,
                        };
                    }

                    var bankDetail = _context.CollectionBanks.FirstOrDefault(x => x.BankCode == collectionDetails.BankCode);
                    if (bankDetail == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Bank Code Detected for Bank Code : " + collectionDetails.BankCode,
                        };
                    }

                    var bankBranchDetail = _context.CollectionBankBranchs.FirstOrDefault(x => x.BranchCode == collectionDetails.BranchCode);
                    if (bankBranchDetail == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Branch Code Detected for Branch Code : " + collectionDetails.BranchCode,
                        };
                    }

                    // The request's date replaces both the stored PaymentDate and the dd-MM-yyyy
                    // part of any generated reference.
                    if (collectionDetails.PaymentDate != null)
                    {
                        paymentDate = collectionDetails.PaymentDate.Value;
                        strPaymentDate = collectionDetails.PaymentDate.Value.ToString("dd-MM-yyyy");
                    }

                    // A null or empty reference causes one to be generated. A reference supplied
                    // by the caller is used as it is.
                    if (string.IsNullOrEmpty(collectionDetails.PaymentRefNumber))
                    {
                        // Drops the last two characters of the platform code, so "DRATETRA" becomes
                        // "EVLET". Codes of two characters or fewer give an empty string.
                        var shortPlatformCode = new String(platFormCode.Reverse().Skip(2).Reverse().ToArray());
                        // With BankCode "058", merchant "MRC01" and platform "DRATETRA", the
                        // result is "058|10CRMDRATET|" followed by the dd-MM-yyyy date, "|67890|"
                        // and the 14-digit stamp. The stamp has only seconds resolution, so the
                        // random tail is what keeps two references generated in the same second
                        // apart.
                        formedPaymentRef = $"{collectionDetails.BankCode}|{merchantReversed}{shortPlatformCode}|{strPaymentDate}|{actualReceiptPart}|{strFullDate}";
                    }
                    else
                    {
                        // The caller's reference is used exactly, including any surrounding
                        // whitespace.
                        formedPaymentRef = collectionDetails.PaymentRefNumber;
                    }

                    // This first duplicate check compares the reference exactly as formed and
                    // rejects it if any stored row already has it.
                    var existingPaymentRef = (_context.CollectionReports.FirstOrDefault(x => x.PaymentRefNumber == formedPaymentRef))?.PaymentRefNumber;
                    if (existingPaymentRef != null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Duplicated Payment Ref. No. Detected. : " + existingPaymentRef,
                        };
                    }


                    // An empty UTIN is stored as null. This value fills both PayerID and
                    // PayerUtin, and it also decides whether the normalization steps run after the
                    // save.
                    payerId = string.IsNullOrEmpty(collectionDetails.PayerUtin) ? null : collectionDetails.PayerUtin;
                    // A receipt number from the caller wins. Otherwise the configured prefix is
                    // joined to the full generated number, for example prefix "RC" and
                    // "1234567890" give "RC1234567890".
                    receiptNo = string.IsNullOrEmpty(collectionDetails.ReceiptNo) ? _appSettings.ReceiptPrefixValue + newReceiptNo : collectionDetails.ReceiptNo;

                    // Agency, revenue, bank and branch names come from the matched lookup rows,
                    // not from the request. Blank optional strings are stored as null. Missing
                    // status, value status and currency default to "00", "CLEARED" and "NGN".
                    // Amount turns a null into 0.00, while Balance keeps AmountPaid as it is, null
                    // included. NormalisedBy and NormalisedDate are set only when ColProviderCode
                    // is exactly "DRATETRA" and ChannelCode exactly "WEB", both case-sensitive.
                    // NormalisedDate is in UTC, while the other timestamps use local time.
                    transParameter = new CollectionReport()
                    {
                        MerchantCode = _appSettings.MerchantCode,
                        ColProviderCode = collectionDetails.ColProviderCode,
                        ChannelCode = collectionDetails.ChannelCode,
                        PaymentRefNumber = formedPaymentRef,
                        PaymentDate = paymentDate,
                        Amount = collectionDetails.AmountPaid ?? 0.00m,
                        PayerName = collectionDetails.PayerName,
                        PayerID = payerId,
                        PayerAddress = collectionDetails.PayerAddress,
                        DepositSlipNumber = collectionDetails.DepositSlipNumber,
                        TelephoneNumber = collectionDetails.TelephoneNumber,
                        PaymentMethodCode = collectionDetails.PaymentMethodCode,
                        PaymentValueStatusCode = string.IsNullOrWhiteSpace(collectionDetails.PaymentValueStatusCode) ? "00" : collectionDetails.PaymentValueStatusCode,
                        ValueStatus = string.IsNullOrWhiteSpace(collectionDetails.ValueStatus) ? "CLEARED" : collectionDetails.ValueStatus,
                        ValueDate = collectionDetails.ValueDate == null ? DateTime.Now : collectionDetails.ValueDate,
                        ReceiptNo = receiptNo,
                        ReceiptDate = collectionDetails.ReceiptDate == null ? DateTime.Now : collectionDetails.ReceiptDate,
                        DratetraReceipt = string.IsNullOrWhiteSpace(collectionDetails.DratetraReceipt) ? null : collectionDetails.DratetraReceipt,
                        DratetraReceiptDate = string.IsNullOrWhiteSpace(collectionDetails.DratetraReceipt) ? null : DateTime.Now,

                        RevenueId = revenueDetail?.RevenueId,
                        RevenueCode = revenueDetail?.RevenueCode,
                        RevenueName = revenueDetail?.RevenueName,

                        AgencyId = agecyDetail?.AgencyId,
                        AgencyCode = agecyDetail?.AgencyCode,
                        AgencyName = agecyDetail?.AgencyName,

                        BankCode = bankDetail?.BankCode,
                        BankName = bankDetail?.BankName,

                        BranchId = bankBranchDetail?.BranchId,
                        BranchCode = bankBranchDetail?.BranchCode,
                        BranchName = bankBranchDetail?.BranchName,

                        ChequeNumber = string.IsNullOrWhiteSpace(collectionDetails.ChequeNumber) ? null : collectionDetails.ChequeNumber,
                        ChequeBankCode = string.IsNullOrWhiteSpace(collectionDetails.ChequeBankCode) ? null : collectionDetails.ChequeBankCode,
                        ChequeBankName = string.IsNullOrWhiteSpace(collectionDetails.ChequeBankName) ? null : collectionDetails.ChequeBankName,
                        PostedBy = collectionDetails.PostedBy,
                        CreatedDate = DateTime.Now,
                        IsReversed = false,
                        ReversedDate = null,
                        ReversalId = null,
                        TransactionReference = string.IsNullOrWhiteSpace(collectionDetails.TransactionReference) ? null : collectionDetails.TransactionReference,
                        AssessmentNo = string.IsNullOrWhiteSpace(collectionDetails.AssessmentNo) ? null : collectionDetails.AssessmentNo,
                        ControlNumber = string.IsNullOrWhiteSpace(collectionDetails.ControlNumber) ? null : collectionDetails.ControlNumber,
                        PaymentPeriod = string.IsNullOrWhiteSpace(collectionDetails.PaymentPeriod) ? null : collectionDetails.PaymentPeriod,
                        Exception = null,
                        IsModified = false,
                        IsUsed = null,
                        IsSplitted = null,
                        PayerUtin = payerId,
                        NormalisedBy = string.IsNullOrWhiteSpace(collectionDetails.ChannelCode) || string.IsNullOrWhiteSpace(collectionDetails.ColProviderCode) || !collectionDetails.ColProviderCode.Equals("DRATETRA") || !collectionDetails.ChannelCode.Equals("WEB") ? null : "DRATETRAPaymentOnlineService",
                        NormalisedDate = string.IsNullOrWhiteSpace(collectionDetails.ChannelCode) || string.IsNullOrWhiteSpace(collectionDetails.ColProviderCode) || !collectionDetails.ColProviderCode.Equals("DRATETRA") || !collectionDetails.ChannelCode.Equals("WEB") ? null : DateTime.UtcNow,
                        UserId = null,
                        PlatformCode = platFormCode,
                        Balance = collectionDetails.AmountPaid,
                        StateCode = null,
                        IsPaymentPeriodSplitted = false,
                        IsPushedToPlatformOwner = false,
                        FinalUTIN = null,
                        CurrencyCode = string.IsNullOrWhiteSpace(collectionDetails.CurrencyCode) ? "NGN" : collectionDetails.CurrencyCode,
                        IsDateExtended = false,

                    };


                    // This second check compares the trimmed reference asynchronously. A supplied
                    // " REF1 " would pass the exact check above and still be rejected here if
                    // "REF1" is already stored. The row itself keeps the untrimmed value.
                    var isDuplicated = await _context.CollectionReports.AnyAsync(x => x.PaymentRefNumber.Equals((formedPaymentRef).Trim()), cancellationToken);
                    if (isDuplicated)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Duplicated Payment Ref. No. Detected. : " + formedPaymentRef.Trim(),
                        };
                    }

                    // The row is added to the context only after every check has passed.
                    // SaveChangeAsync returns the number of affected rows.
                    _context.CollectionReports.Add(transParameter);

                    var result = await _context.SaveChangeAsync(cancellationToken);
                    // A count of zero skips this block and falls through to the generic failure
                    // reply at the end of the try.
                    if (result > 0)
                    {
                        // The follow-up steps run only for payments that carry a payer UTIN.
                        if (!string.IsNullOrWhiteSpace(payerId))
                        {
                            // ProcessNormalizedPayment always runs before the normalization push.
                            // The push happens only when PAYERevenueCode is configured and matches
                            // the row's revenue code, ignoring case. The MessageClass returned by
                            // the push is not inspected, so a failed post still ends in the
                            // success reply. An exception thrown in these steps reaches the catch
                            // and yields Failure, even though the save has already returned.
                            await ProcessNormalizedPayment(transParameter, cancellationToken);
                            if (!string.IsNullOrWhiteSpace(_appSettings.PAYERevenueCode) && (transParameter.RevenueCode.Equals(_appSettings.PAYERevenueCode, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                await SendPaymentToNormalizationDatabase(transParameter, cancellationToken);
                            }
                        }

                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Success,
                            StatusMessage = $"Record inserted into collections table successfully"
                        };
                    }
                }
                else
                {
                    // The DTO path runs no code lookups and no duplicate-reference checks. The row
                    // is whatever the mapper produces.
                    transParameter = _mapper.Map<CollectionReport>(collectionReportsDto);
                    _context.CollectionReports.Add(transParameter);
                    var result = await _context.SaveChangeAsync(cancellationToken);
                    if (result > 0)
                    {

                        // The same follow-up rules as the other branch apply, keyed on the
                        // PayerUtin that came out of the mapping.
                        if (!string.IsNullOrWhiteSpace(transParameter.PayerUtin))
                        {
                            await ProcessNormalizedPayment(transParameter, cancellationToken);
                            if (!string.IsNullOrWhiteSpace(_appSettings.PAYERevenueCode) && (transParameter.RevenueCode.Equals(_appSettings.PAYERevenueCode, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                await SendPaymentToNormalizationDatabase(transParameter, cancellationToken);
                            }
                        }

                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Success,
                            StatusMessage = $"Record inserted into collections table successfully",
                        };
                    }
                }

                // Reached only when the save in either branch reported zero affected rows.
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = $"Unable to insert record into collections table successfully",
                };

            }
            catch (Exception ex)
            {
                // Every exception, whether from lookups, mapping, saving or the follow-up calls,
                // is returned as a failure message through Output.
                var message = ex.Output();
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message,
                };
            }
        }

        /// <summary>
        /// Records a credit note or assessment entry in the collections ledger. It validates the
        /// same four codes as a payment notification, but takes names directly from the command
        /// instead of the lookup rows. The provider is always "DRATETRA", the currency "NGN", and
        /// the status "00"/"CLEARED".
        /// </summary>
        public async Task<MessageClass> InsertIntoCollectionsTable(AssNormOrCreditNoteCommand sentData, CollectionReportsDto collectionReportsDto = null, CancellationToken cancellationToken = default)
        {

            CollectionReport transParameter = new CollectionReport();

            try
            {

                string payerId = string.Empty;
                string receiptNo = string.Empty;
                string formedPaymentRef = string.Empty;

                var paymentDate = DateTime.Now;
                var strPaymentDate = DateTime.Today.ToString("dd-MM-yyyy");
                var strFullDate = DateTime.Now.ToString("ddMMyyyyhhmmss", DateTimeFormatInfo.InvariantInfo);

                var newReceiptNo = GetDigitRandomNumbers();

                var actualReceiptPart = string.Join("", newReceiptNo.Skip(5));
                var merchantReversed = new String(_appSettings.MerchantCode.Reverse().ToArray());
                // The platform code stays empty unless a reference is generated. Entries that come
                // with their own reference are therefore stored with an empty PlatformCode.
                var platFormCode = "";

                // As with payment notifications, any supplied DTO takes the mapping path, and
                // command fields are used only when the DTO is null.
                if (sentData != null && collectionReportsDto == null)
                {

                    // Each lookup keeps only the row's id. The stored agency, revenue, bank and
                    // branch names are taken from the command itself.
                    var agencyId = _context.CollectionAgencys.FirstOrDefault(x => x.AgencyCode == sentData.AgencyCode)?.AgencyId;
                    if (agencyId == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Agency Code Detected for Agency Code : " + sentData.AgencyCode,
                        };
                    }

                    var revenueId = _context.CollectionRevenues.FirstOrDefault(x => x.RevenueCode == sentData.RevenueCode)?.RevenueId;
                    if (revenueId == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Revenue Code Detected for Revenue Code : " + sentData.RevenueCode,
                        };
                    }

                    var bankId = _context.CollectionBanks.FirstOrDefault(x => x.BankCode == sentData.BankCode)?.BankId;
                    if (bankId == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Bank Code Detected for Bank Code : " + sentData.BankCode,
                        };
                    }

                    var branchId = _context.CollectionBankBranchs.FirstOrDefault(x => x.BranchCode == sentData.BranchCode)?.BranchId;
                    if (branchId == null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Unknown Branch Code Detected for Branch Code : " + sentData.BranchCode,
                        };
                    }


                    if (sentData.PaymentDate != null)
                    {
                        paymentDate = sentData.PaymentDate.Value;
                        strPaymentDate = sentData.PaymentDate.Value.ToString("dd-MM-yyyy");
                    }

                    if (string.IsNullOrEmpty(sentData.PaymentRefNumber))
                    {
                        // The command's PlatFormName becomes the platform code. It is stored on
                        // the row and shortened by dropping its last two characters for the
                        // reference.
                        platFormCode = sentData.PlatFormName;
                        var shortPlatformCode = new String(platFormCode.Reverse().Skip(2).Reverse().ToArray());

                        // The reference has the same five-part layout as a generated payment
                        // reference: bank, reversed merchant plus short platform, date, receipt
                        // tail and time stamp.
                        formedPaymentRef = $"{sentData.BankCode}|{merchantReversed}{shortPlatformCode}|{strPaymentDate}|{actualReceiptPart}|{strFullDate}";
                    }
                    else
                    {
                        formedPaymentRef = sentData.PaymentRefNumber;
                    }

                    // Only one duplicate check runs here, and it compares the reference exactly
                    // with no trimming.
                    var existingPaymentRef = (_context.CollectionReports.FirstOrDefault(x => x.PaymentRefNumber == formedPaymentRef))?.PaymentRefNumber;
                    if (existingPaymentRef != null)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Failure,
                            StatusMessage = "Duplicated Payment Ref. No. Detected. : " + existingPaymentRef,
                        };
                    }


                    // The UTIN goes into PayerID only. PayerUtin is stored as null below.
                    payerId = string.IsNullOrEmpty(sentData.PayerUtin) ? null : sentData.PayerUtin;
                    // The receipt number is always generated as the configured prefix plus the
                    // full random number.
                    receiptNo = _appSettings.ReceiptPrefixValue + newReceiptNo;

                    // ProposedAmount fills both Amount and Balance, and ApprovedBy is recorded as
                    // PostedBy. Deposit, cheque, assessment and normalisation fields are left
                    // empty.
                    transParameter = new CollectionReport()
                    {
                        MerchantCode = _appSettings.MerchantCode,
                        ColProviderCode = "DRATETRA",
                        ChannelCode = sentData.PaymentChannel,
                        PaymentRefNumber = formedPaymentRef,
                        PaymentDate = paymentDate,
                        Amount = sentData.ProposedAmount,
                        PayerName = sentData.PayerName,
                        PayerID = payerId,
                        PayerAddress = sentData.PayerAddress,
                        DepositSlipNumber = null,
                        TelephoneNumber = null,
                        PaymentMethodCode = sentData.PaymentMethodCode,
                        PaymentValueStatusCode = "00",
                        ValueStatus = "CLEARED",
                        ValueDate = DateTime.Now,
                        ReceiptNo = receiptNo,
                        ReceiptDate = DateTime.Now,
                        DratetraReceipt = null,
                        DratetraReceiptDate = null,

                        RevenueId = revenueId,
                        RevenueCode = sentData.RevenueCode,
                        RevenueName = sentData.RevenueName,

                        AgencyId = agencyId,
                        AgencyCode = sentData.AgencyCode,
                        AgencyName = sentData.AgencyName,

                        BankCode = sentData.BankCode,
                        BankName = sentData.BankName,

                        BranchId = branchId,
                        BranchCode = sentData.BranchCode,
                        BranchName = sentData.BranchName,

                        ChequeNumber = null,
                        ChequeBankCode = null,
                        ChequeBankName = null,
                        PostedBy = sentData.ApprovedBy,
                        CreatedDate = DateTime.Now,
                        IsReversed = false,
                        ReversedDate = null,
                        ReversalId = null,
                        TransactionReference = null,
                        AssessmentNo = null,
                        ControlNumber = null,
                        PaymentPeriod = sentData.PaymentPeriod,
                        Exception = null,
                        IsModified = false,
                        IsUsed = null,
                        IsSplitted = null,
                        PayerUtin = null,
                        NormalisedBy = null,
                        NormalisedDate = null,
                        UserId = null,
                        PlatformCode = platFormCode,
                        Balance = sentData.ProposedAmount,
                        StateCode = null,
                        IsPaymentPeriodSplitted = false,
                        IsPushedToPlatformOwner = false,
                        FinalUTIN = null,
                        CurrencyCode = "NGN",
                        IsDateExtended = false,
                    };

                    // Unlike a payment notification, a successful save here triggers no
                    // normalization calls.
                    _context.CollectionReports.Add(transParameter);
                    var results = await _context.SaveChangeAsync(cancellationToken);
                    if (results > 0)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Success,
                            StatusMessage = $"Record inserted into collections table successfully",
                        };
                    }

                }
                else
                {
                    // A supplied DTO is mapped and saved without code validation or duplicate
                    // checks.
                    transParameter = _mapper.Map<CollectionReport>(collectionReportsDto);
                    _context.CollectionReports.Add(transParameter);
                    var results = await _context.SaveChangeAsync(cancellationToken);
                    if (results > 0)
                    {
                        return new MessageClass()
                        {
                            StatusId = ResponseMessage.Success,
                            StatusMessage = $"Record inserted into collections table successfully",
                        };
                    }

                }

                // Reached when the save in either branch reported zero affected rows.
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = $"Unable to insert record into collections table successfully",
                };

            }
            catch (Exception ex)
            {
                // Any exception is turned into a failure message rather than passed to the caller.
                var message = ex.Output();
                return new MessageClass()
                {
                    StatusId = ResponseMessage.Failure,
                    StatusMessage = message,
                };
            }
        }

        /// <summary>
        /// Returns up to 100 of the most recently created payments for this merchant that have a
        /// payer UTIN but have not yet been pushed to the payers ledger. Unlike the write methods,
        /// it does not catch exceptions.
        /// </summary>
        public async Task<Response<List<CollectionReportDto>>> GetAllPaymentsPendingPayersLedgerPushAsync(GetAllPaymentsPendingPayersLedgerPushQuery request, CancellationToken cancellationToken)
        {
            Response<List<CollectionReportDto>> collectionresponse = new Response<List<CollectionReportDto>>();

            // The query filters by merchant code, the IsPushedToPayersLedger flag and a non-null,
            // non-empty PayerUtin. It orders newest first by CreatedDate and caps the result at
            // 100 rows before reading.
            var theResult = await
          _context.CollectionReports.Where(x => x.MerchantCode == _appSettings.MerchantCode && x.IsPushedToPayersLedger == false
          && (x.PayerUtin != string.Empty && x.PayerUtin != null)).Distinct().OrderByDescending(x => x.CreatedDate).Take(100).ToListAsync(cancellationToken)
                      .ConfigureAwait(false);

            // The list is sized for every row read, though the in-memory filter below may add
            // fewer.
            var collectionReportsDto = new List<CollectionReportDto>(theResult.Count);
            if (theResult.Any())
            {
                // Rows with a whitespace-only PayerUtin pass the query and are dropped in memory
                // before mapping, so the list can hold fewer items than were read.
                collectionReportsDto.AddRange(
                theResult.Where(x => !string.IsNullOrEmpty(x.PayerUtin) && !string.IsNullOrWhiteSpace(x.PayerUtin))
                    .Select(collectionReportDto => new CollectionReportDto()
                    {
                        AgencyCode = collectionReportDto.AgencyCode,
                        AgencyName = collectionReportDto.AgencyName,
                        RevenueCode = collectionReportDto.RevenueCode,
                        RevenueName = collectionReportDto.RevenueName,
                        Amount = collectionReportDto.Amount,
                        BankName = collectionReportDto.BankName,
                        ChannelCode = collectionReportDto.ChannelCode,
                        ReceiptNo = collectionReportDto.ReceiptNo,
                        PayerAddress = collectionReportDto.PayerAddress,
                        PaymentDate = collectionReportDto.PaymentDate,
                        PaymentRefNumber = collectionReportDto.PaymentRefNumber,
                        PayerUtin = collectionReportDto.PayerUtin,
                        PayerName = collectionReportDto.PayerName,
                        BranchName = collectionReportDto.BranchName,
                        PostedBy = collectionReportDto.PostedBy
                    }));
            }

            // Success depends on whether any rows were read, not on how many were mapped. If every
            // row had a whitespace-only UTIN, the reply is "Record found" with an empty list.
            if (theResult.Any())
            {
                collectionresponse.Succeeded = true;
                collectionresponse.Message = $"Record found";
                collectionresponse.Data = collectionReportsDto;
                return collectionresponse;
            }

            // When no rows match, Data is not assigned, so callers should check Succeeded before
            // using it.
            collectionresponse.Succeeded = false;
            collectionresponse.Message = $"Record not found";
            return collectionresponse;
        }
    }
}
