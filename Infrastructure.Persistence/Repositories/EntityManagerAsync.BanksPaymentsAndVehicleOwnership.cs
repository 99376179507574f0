/*
 * Serves bank, branch, agency-revenue and vehicle-ownership lookups and payment and ownership
 * updates against the EF Core context _context, wrapping results in Response<T> or MessageClass
 * objects. The list queries filter and sort in the database or in memory, and report an empty
 * result as a failure with an empty Data list rather than as success. The update methods load rows
 * by payment or ownership reference, change flags or amounts on the tracked entities and save
 * them, either once per reference or once for a whole batch. ProcessAssNormOrCreditNote and
 * PaymentNotificationAsync route by a source id or provider code, some cases going on to
 * InsertIntoCollectionsTable or ProcessPaymentNotification. The command methods catch exceptions
 * and return the text from ex.Output() as a failure message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Commands;
using Application.Dtos;
using Application.Enums;
using Application.Exceptions;
using Application.Interfaces;
using Application.Queries;
using AutoMapper;
using Dapper;
using Domain.Entities;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Shared.Helpers;
using Microsoft.EntityFrameworkCore;


namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Returns ownership records ordered by ReceivedOn, received from StartDate through the
        /// day of EndDate.
        /// </summary>
        public async Task<Response<List<FRSCVehicleOwnership>>> ViewAllFRSCVehicleOwnershipDetails(ViewAllFRSCVehicleOwnershipQuery request, CancellationToken cancellationToken)
        {
            // Used as Data on the not-found path, so callers get an empty list and never a null.
            List<FRSCVehicleOwnership> emptyData = new List<FRSCVehicleOwnership>();
            Response<List<FRSCVehicleOwnership>> response = new Response<List<FRSCVehicleOwnership>>();
            List<FRSCVehicleOwnership> result;
            // StartDate and EndDate are turned into text and parsed back with the current culture,
            // so their string form must parse as a date.
            var startDate = Convert.ToDateTime(request.StartDate.ToString());
            // An end at midnight of day E gives a bound at the start of E+1, so all of E is
            // included. An end that carries a time of day moves this bound by that time.
            var endDateExclusive = Convert.ToDateTime(request.EndDate.ToString()).AddDays(1);

            // Filtering and ordering are translated to SQL, so only the matching rows are read.
            // With start D and end E, the query keeps rows where D <= ReceivedOn < E plus one day.
            result = await _context.FRSCVehicleOwnership.Where(x => x.ReceivedOn >= startDate && x.ReceivedOn < endDateExclusive).OrderBy(x => x.ReceivedOn)
               .ToListAsync(cancellationToken).ConfigureAwait(false);

            // An empty date range is reported with Succeeded false, not as a successful empty
            // list.
            if (!result.Any())
            {
                response.Succeeded = false;
                response.Message = "Record not found.";
                response.Data = emptyData;
                return response;
            }

            response.Succeeded = true;
            response.Message = "Transaction Successful.";
            response.Data = result;
            return response;
        }

        /// <summary>
        /// Lists active banks whose isInternal flag is false, as code and name pairs sorted by bank
        /// name.
        /// </summary>
        public async Task<Response<List<CollectionBankDto>>> GetAllIGRBanks(GetAllIGRBanksQuery request, CancellationToken cancellationToken)
        {

            List<CollectionBankDto> emptyData = new List<CollectionBankDto>();
            Response<List<CollectionBankDto>> response = new Response<List<CollectionBankDto>>();
            List<CollectionBankDto> result;

            // The projection runs inside the query, so only BankCode and BankName are read.
            // AsNoTracking keeps the context from tracking the rows it reads.
            result = await _context.CollectionBanks
               .AsNoTracking()
               .Where(bank => bank.IsActive == true && bank.isInternal == false)
               .Select(bank =>
                   new CollectionBankDto
                   {
                       BankCode = bank.BankCode,
                       BankName = bank.BankName
                   })
               .OrderBy(x => x.BankName).ToListAsync(cancellationToken).ConfigureAwait(false);

            if (!result.Any())
            {
                response.Succeeded = false;
                response.Message = "Record not found.";
                response.Data = emptyData;
                return response;
            }
            response.Succeeded = true;
            response.Message = "Transaction Successful.";
            response.Data = result;
            return response;
        }


        /// <summary>
        /// Works like GetAllIGRBanks but omits the isInternal filter, so internal banks are listed
        /// as well.
        /// </summary>
        public async Task<Response<List<CollectionBankDto>>> GetAllIGRBanksForInterNalUse(GetAllIGRBanksForInterUseQuery request, CancellationToken cancellationToken)
        {


            List<CollectionBankDto> result;
            List<CollectionBankDto> emptyData = new List<CollectionBankDto>();
            Response<List<CollectionBankDto>> response = new Response<List<CollectionBankDto>>();

            result = await _context.CollectionBanks
                .AsNoTracking()
                .Where(bank => bank.IsActive == true)
                .Select(bank =>
                    new CollectionBankDto
                    {
                        BankCode = bank.BankCode,
                        BankName = bank.BankName
                    })
                .OrderBy(x => x.BankName).ToListAsync(cancellationToken).ConfigureAwait(false);

            if (!result.Any())
            {
                response.Succeeded = false;
                response.Message = "Record not found.";
                response.Data = emptyData;
                return response;
            }
            response.Succeeded = true;
            response.Message = "Transaction Successful.";
            response.Data = result;
            return response;
        }


        /// <summary>
        /// Builds agency and revenue pairs for the configured merchant, joining active non-internal
        /// revenues to that merchant's non-internal agencies on AgencyId.
        /// </summary>
        public async Task<Response<List<AgenciesRevenueDto>>> GetAllAgenciesRevenueAsync(GetAllAgenciesRevenueQuery request, CancellationToken cancellationToken)
        {

            List<CollectionRevenue> revenueResult = new List<CollectionRevenue>();
            List<CollectionAgency> agencyResult = new List<CollectionAgency>();
            List<AgenciesRevenueDto> resultsData = new List<AgenciesRevenueDto>();
            Response<List<AgenciesRevenueDto>> response = new Response<List<AgenciesRevenueDto>>();

            // Each table is materialised by its own query, and the join below then runs in memory
            // with LINQ to Objects rather than in SQL.
            revenueResult = await _context.CollectionRevenues.Where(x => x.IsActive == true && x.isInternal == false).ToListAsync(cancellationToken).ConfigureAwait(false);
            agencyResult = await _context.CollectionAgencys.Where(x => x.MerchantCode == _appSettings.MerchantCode && x.isInternal == false).ToListAsync(cancellationToken).ConfigureAwait(false);

            // This is an inner join. A revenue whose AgencyId has no agency in agencyResult is
            // dropped, and an agency with three revenues yields three rows that share its
            // AgencyCode and AgencyName.
            var results = from o in revenueResult
                          join t in agencyResult on o.AgencyId equals t.AgencyId
                          select new AgenciesRevenueDto
                          {
                              AgencyCode = t.AgencyCode,
                              AgencyName = t.AgencyName,
                              RevenueCode = o.RevenueCode,
                              RevenueName = o.RevenueName,
                          };

            // results is a deferred query. Any() and the ToList() below each enumerate it again,
            // but both run over lists already in memory, so no further database call is made.
            if (!results.Any())
            {
                response.Succeeded = false;
                response.Message = "Record not found.";
                response.Data = resultsData;
                return response;
            }
            // Only AgencyName sets the order. Enumerable.OrderBy is stable, so rows with the same
            // agency name keep the join's order, which follows revenueResult as the database
            // returned it.
            resultsData = results.OrderBy(x => x.AgencyName).ToList();
            response.Succeeded = true;
            response.Message = "Transaction Successful.";
            response.Data = resultsData;
            return response;
        }

        /// <summary>
        /// Returns the active branches of request.BankCode sorted by BranchName. The mapping to
        /// DTOs happens after the rows are loaded.
        /// </summary>
        public async Task<Response<List<CollectionBankBranchDto>>> GetAllIGRBanksBranch(GetAllIGRBanksBranchQuery request, CancellationToken cancellationToken)
        {


            List<CollectionBankBranchDto> emptyData = new List<CollectionBankBranchDto>();
            Response<List<CollectionBankBranchDto>> response = new Response<List<CollectionBankBranchDto>>();
            List<CollectionBankBranch> result;

            result = await _context.CollectionBankBranchs
                .AsNoTracking()
                .Where(branch => branch.IsActive == true && branch.BankCode == request.BankCode)
                .OrderBy(x => x.BranchName).ToListAsync(cancellationToken).ConfigureAwait(false);

            if (!result.Any())
            {
                response.Succeeded = false;
                // Both the failure and the success messages include the requested bank code.
                response.Message = $"Record not found for Bank Code : {request.BankCode}";
                response.Data = emptyData;
                return response;
            }
            // The conversion uses the CollectionBankBranch to CollectionBankBranchDto map
            // registered with _mapper.
            var data = _mapper.Map<List<CollectionBankBranchDto>>(result);
            response.Succeeded = true;
            response.Message = $"Transaction Successful for Bank Code : {request.BankCode}";
            response.Data = data;
            return response;
        }

        /// <summary>
        /// Routes on SourceId. Source 2 applies ProposedAmount to an existing payment, sources 3
        /// and 4 both pass the command to InsertIntoCollectionsTable, and any other value fails
        /// with an unknown-source message.
        /// </summary>
        public async Task<MessageClass> ProcessAssNormOrCreditNote(AssNormOrCreditNoteCommand request, CancellationToken cancellationToken)
        {

            MessageClass message = new MessageClass();


            try
            {
                switch (request.SourceId)
                {
                    case 2:
                        {
                            // Every row with this reference is loaded, but only the first is
                            // changed. With no OrderBy, which row comes first among duplicates is
                            // not fixed.
                            List<CollectionReport> collections = await _context.CollectionReports
                                      .Where(x => x.PaymentRefNumber == request.PaymentRefNumber).ToListAsync(cancellationToken).ConfigureAwait(false);

                            if (!collections.Any())
                            {
                                message.StatusId = ResponseMessage.Failure;
                                message.StatusMessage =
                                    $"Payment Reference No. Not Found For :- {request.PaymentRefNumber}";
                                return message;
                            }

                            var collect = collections.FirstOrDefault();
                            if (collect != null)
                            {
                                // A proposed amount equal to the balance is accepted. For example,
                                // with PaymentBalance 500 and ProposedAmount 300, AmountUsed rises
                                // by 300 and the row is marked used. With 600, control skips to
                                // the failure message below.
                                if (collect.PaymentBalance >= request.ProposedAmount)
                                {
                                    collect.AmountUsed += request.ProposedAmount;
                                    collect.IsPushedToPlatformOwner = true;
                                    collect.AssessmentNo = request.AssessmentNo;
                                    collect.IsUsed = true;

                                    // The context's SaveChangeAsync is called without the token. A
                                    // count above zero means a row was written.
                                    if (await _context.SaveChangeAsync() > 0)
                                    {
                                        message.StatusId = ResponseMessage.Success;
                                        message.StatusMessage = $"Record updated successfully in collection database For :- {request.PaymentRefNumber}";
                                        return message; ;
                                    }
                                    else
                                    {
                                        message.StatusId = ResponseMessage.Failure;
                                        message.StatusMessage = $"Unable to update record in collections table successfully For :- {request.PaymentRefNumber}";
                                        return message;
                                    }

                                }

                            }
                            // Reached when the payment balance is lower than ProposedAmount,
                            // because each other path above has already returned.
                            message.StatusId = ResponseMessage.Failure;
                            message.StatusMessage = $"Proposed Amount can't be greater than Payment Balance For Payment Ref. No. :- {request.PaymentRefNumber}";

                            break;
                        }
                    case 3:
                        {

                            // The whole command is passed on with null as the second argument, and
                            // its returned message replaces the local one.
                            message = await InsertIntoCollectionsTable(request, null, cancellationToken);

                            break;
                        }
                    case 4:
                        {

                            // Source 4 takes the same path as source 3.
                            message = await InsertIntoCollectionsTable(request, null, cancellationToken);

                            break;
                        }
                    default:
                        {

                            message.StatusMessage = $"Unknown Source Id :- {request.SourceId}";
                            message.StatusId = ResponseMessage.Failure;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {

                // ex.Output() from Infrastructure.Shared.Helpers turns the exception into the text
                // returned as StatusMessage.
                var outputmessage = $"{ex.Output()}";
                message.StatusId = ResponseMessage.Failure;
                message.StatusMessage = outputmessage;
                return message;
            }


            return message;


        }

        /// <summary>
        /// Parses the provider code carried in CollectionReportDetails and routes the notification
        /// by provider.
        /// </summary>
        public async Task<MessageClass> PaymentNotificationAsync(PaymentNofificationCommand request, CancellationToken cancellationToken)
        {
            MessageClass message = new MessageClass();

            try
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric text. A number
                // that matches no named member parses successfully and then lands in the default
                // branch. A null CollectionReportDetails throws, and the catch below turns that
                // into a failure message.
                if (Enum.TryParse(request.CollectionReportDetails.ColProviderCode, out ColProviderCode code))
                {
                    switch (code)
                    {
                        // For PSSP the method returns the new MessageClass as constructed, with
                        // its default StatusId and StatusMessage.
                        case ColProviderCode.PSSP:
                            {
                                break;
                            }
                        case ColProviderCode.NIBSS:
                            {
                                // NIBSS notifications are handled by ProcessPaymentNotification,
                                // and its message is returned.
                                message = await ProcessPaymentNotification(request, null, cancellationToken);
                                break;
                            }

                        default:
                            {
                                message.StatusMessage = $"Unknown Source Id :- {code}";
                                message.StatusId = ResponseMessage.Failure;
                                break;
                            }

                    }
                }
                else
                {
                    // Text that parses to no member ends up here and echoes the raw provider code.
                    message.StatusMessage = $"Invalid Collection Provider code - {request.CollectionReportDetails.ColProviderCode}";
                    message.StatusId = ResponseMessage.Failure;
                }


            }
            catch (Exception ex)
            {
                // Any exception, including a null CollectionReportDetails, becomes a failure whose
                // message comes from ex.Output().
                string outputmessage = $"{ex.Output()}";
                message.StatusId = ResponseMessage.Failure;
                message.StatusMessage = outputmessage;
                return message;
            }


            return message;
        }

        public async Task<Response<CollectionReportUpdateResponse>> UpdateAllPaymentsDownloaded(DownloadAllPaymentsUpdateCommand request, CancellationToken cancellationToken)
        {
            Response<CollectionReportUpdateResponse> response = new Response<CollectionReportUpdateResponse>();
            CollectionReportUpdate collectionUpdate = new CollectionReportUpdate();
            List<CollectionReportUpdate> collectionUpdateList = new List<CollectionReportUpdate>();
            CollectionReportUpdateResponse resp = new CollectionReportUpdateResponse();
            try
            {
                // Each reference is looked up and saved on its own, so earlier references stay
                // committed when a later one fails or throws. Once one reference fails, Succeeded
                // and Message keep that failure. The list keeps every outcome.
                foreach (var item in request.collectionReportUpdateDetails)
                {
                    // A fresh entry for each reference, so the outcomes in the list do not share
                    // an object.
                    collectionUpdate = new CollectionReportUpdate();
                    // Only rows not yet downloaded match. Sending the same reference again is
                    // therefore reported as not found with StatusId -1.
                    List<CollectionReport> collections = await _context.CollectionReports
                                      .Where(x => x.PaymentRefNumber == item.PaymentRefNumber && x.IsDownloadedToPDMS == false).ToListAsync(cancellationToken).ConfigureAwait(false);

                    if (!collections.Any())
                    {
                        response.Succeeded = false;
                        response.Message = "One or more Payment Reference No. Not Found.";
                        collectionUpdate.StatusMessage = $"Payment Reference No. Not Found {item.PaymentRefNumber}";
                        collectionUpdate.StatusId = -1;
                        collectionUpdate.ReferenceNumber = item.PaymentRefNumber;
                        collectionUpdateList.Add(collectionUpdate);
                        // Data is rebuilt around the same growing list after each item. With an
                        // empty request the loop never runs, so Succeeded, Message and Data keep
                        // their default values.
                        resp = new CollectionReportUpdateResponse { CollectionReportUpdate = collectionUpdateList };
                        response.Data = resp;

                    }
                    else
                    {
                        // Only the first matching row is flagged. Other rows with the same
                        // reference stay unflagged and will match the next call.
                        var collect = collections.FirstOrDefault();
                        if (collect != null)
                        {
                            // Always true at this point, because the query already excluded rows
                            // that were downloaded.
                            if (!collect.IsDownloadedToPDMS)
                            {
                                collect.IsDownloadedToPDMS = true;
                                // Each reference is saved separately with the cancellation token,
                                // so a cancellation between items leaves the earlier items saved.
                                if (await _context.SaveChangeAsync(cancellationToken) > 0)
                                {
                                    // The check runs before the current item is added. For A
                                    // saved, B not found, C saved, Succeeded becomes true after A,
                                    // false at B, and stays false at C because B's -1 is in the
                                    // list.
                                    if (collectionUpdateList.All(x => x.StatusId == 1))
                                    {
                                        response.Succeeded = true;
                                        response.Message = "Record updated successfully.";
                                    }
                                    collectionUpdate.StatusMessage = "Record updated successfully.";
                                    collectionUpdate.StatusId = 1;
                                    collectionUpdate.ReferenceNumber = item.PaymentRefNumber;
                                    collectionUpdateList.Add(collectionUpdate);
                                    resp = new CollectionReportUpdateResponse { CollectionReportUpdate = collectionUpdateList };
                                    response.Data = resp;
                                }
                                else
                                {
                                    response.Succeeded = false;
                                    response.Message = "Unable to update record.";
                                    collectionUpdate.StatusMessage = $"Unable to update record. {item.PaymentRefNumber}";
                                    collectionUpdate.StatusId = -1;
                                    collectionUpdate.ReferenceNumber = item.PaymentRefNumber;
                                    collectionUpdateList.Add(collectionUpdate);
                                    resp = new CollectionReportUpdateResponse { CollectionReportUpdate = collectionUpdateList };
                                    response.Data = resp;
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // On an exception, Data keeps the wrapper set before the throw, which lists the
                // outcomes of the items already handled.
                string outputmessage = $"{ex.Output()}";
                response.Succeeded = false;
                response.Message = outputmessage;
                return response;
            }

            return response;

        }

        /// <summary>
        /// Checks each requested ownership record, stages the accepted ones, and writes them all in
        /// one save at the end. Each item's outcome is reported in Data.
        /// </summary>
        public async Task<Response<List<CreateVehicleOwnershipResponse>>> CreateVehicleProofOfOwnership(CreateVehicleOwnershipCommand request, CancellationToken cancellationToken)
        {
            Response<List<CreateVehicleOwnershipResponse>> response = new Response<List<CreateVehicleOwnershipResponse>> { Data = new List<CreateVehicleOwnershipResponse>() };
            try
            {
                foreach (var item in request.Request)
                {
                    var issue = new CreateVehicleOwnershipResponse
                    {
                        Reference = item.Reference,
                        PlateNumber = item.PlateNumber
                    };

                    // The duplicate check sees rows already saved and rows added earlier in this
                    // loop, so a Reference is taken once per request.
                    if (_context.FRSCVehicleOwnership.Local.Any(v => v.Reference == item.Reference) || await _context.FRSCVehicleOwnership.AnyAsync(v => v.Reference == item.Reference, cancellationToken).ConfigureAwait(false))
                    {
                        // Duplicates are rejected before the field checks, so an item that is both
                        // a duplicate and incomplete is reported as already existing.
                        issue.StatusMessage = "Record already exists.";
                        issue.Status = false;
                        response.Data.Add(issue);
                        continue;
                    }

                    // Reference is not checked here. An Amount of zero or less is rejected,
                    // because Convert.ToDecimal(0.00) is 0m.
                    if (string.IsNullOrEmpty(item.CustomerName) ||
                        string.IsNullOrEmpty(item.PlateNumber) ||
                        item.Amount <= Convert.ToDecimal(0.00))
                    {
                        issue.StatusMessage = "Mandatory fields are missing.";
                        issue.Status = false;
                        response.Data.Add(issue);
                        continue;
                    }


                    VehicleOwnershipRequestDto dtoData = new VehicleOwnershipRequestDto
                    {
                        CustomerName = item.CustomerName,
                        CustomerPhoneNumber = item.CustomerPhoneNumber,
                        Amount = item.Amount,
                        Reference = item.Reference,
                        ServiceName = item.ServiceName,
                        PlateNumber = item.PlateNumber,
                        VehicleMake = item.VehicleMake,
                        VehicleModel = item.VehicleModel,
                        VehicleCategory = item.VehicleCategory,
                        VehicleType = item.VehicleType,
                        ServiceDate = item.ServiceDate,
                        CustomerAddress = item.CustomerAddress,
                        Center = item.Center
                    };

                    // The DTO is mapped to the entity through _mapper. AddAsync only stages the
                    // row in the context, so nothing is written until the save below.
                    var ownership = _mapper.Map<FRSCVehicleOwnership>(dtoData);
                    await _context.FRSCVehicleOwnership.AddAsync(ownership, cancellationToken).ConfigureAwait(false);

                    issue.StatusMessage = "Record received successfully.";
                    issue.Status = true;
                    response.Data.Add(issue);
                }

                int rowsAffected = 0;
                // The save runs only when at least one item was accepted. If it throws, the catch
                // changes Succeeded and Message, but Data keeps the per-item statuses set in the
                // loop.
                if (response.Data.Any(x => x.Status == true))
                {
                    rowsAffected = await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                }

                // If every item was rejected, the save is skipped, rowsAffected stays 0 and the
                // response reports failure.
                response.Succeeded = rowsAffected > 0;
                response.Message = rowsAffected > 0 ? "Records received successfully." : "Failed to process all records.";
            }
            catch (Exception ex)
            {
                string outputMessage = ex.Output();
                response.Succeeded = false;
                response.Message = outputMessage;
            }

            return response;
        }

        /// <summary>
        /// Marks ownership records as downloaded, one reference at a time. Overall success is
        /// decided after every reference has been tried.
        /// </summary>
        public async Task<Response<CollectionReportUpdateResponse>> UpdateAllFRSCVehicleOwnershipDownloaded(DownloadAllFRSCVehicleOwnershipUpdateCommand request, CancellationToken cancellationToken)
        {
            Response<CollectionReportUpdateResponse> response = new Response<CollectionReportUpdateResponse>();
            List<CollectionReportUpdate> collectionUpdateList = new List<CollectionReportUpdate>();

            try
            {
                foreach (var item in request.UpdateDetails)
                {
                    // As with payments, a reference that is already marked as downloaded is
                    // reported as not found.
                    var records = await _context.FRSCVehicleOwnership.Where(x => x.Reference == item.Reference && !x.IsDownloadedToPDMS).ToListAsync(cancellationToken).ConfigureAwait(false);
                    if (!records.Any())
                    {
                        AddCollectionUpdate(collectionUpdateList, item.Reference, -1, "Payment Reference No. Not Found " + item.Reference);
                        continue;
                    }

                    var record = records.FirstOrDefault();
                    if (record != null)
                    {
                        // Only the first matching record is flagged and saved for this reference.
                        record.IsDownloadedToPDMS = true;

                        if (await _context.SaveChangesAsync(cancellationToken) > 0)
                        {
                            AddCollectionUpdate(collectionUpdateList, item.Reference, 1, "Record updated successfully.");
                        }
                        else
                        {
                            AddCollectionUpdate(collectionUpdateList, item.Reference, -1, "Unable to update record. " + item.Reference);
                        }
                    }
                }

                // All() is true for an empty list, so an empty UpdateDetails gives Succeeded true
                // with an empty outcome list.
                response.Succeeded = collectionUpdateList.All(u => u.StatusId == 1);
                response.Message = response.Succeeded ? "All records updated successfully." : "Some records failed to update.";
                response.Data = new CollectionReportUpdateResponse { CollectionReportUpdate = collectionUpdateList };
            }
            catch (Exception ex)
            {
                // Data is not set on this path, so the outcomes gathered before the exception are
                // not returned, although earlier saves stay committed.
                response.Succeeded = false;
                response.Message = ex.Output();
            }

            return response;
        }

        /// <summary>
        /// Appends one outcome entry. The callers here use StatusId 1 for an update and -1 for a
        /// reference that was not found or could not be saved.
        /// </summary>
        private void AddCollectionUpdate(List<CollectionReportUpdate> collectionUpdateList, string referenceNumber, int statusId, string statusMessage)
        {
            collectionUpdateList.Add(new CollectionReportUpdate
            {
                ReferenceNumber = referenceNumber,
                StatusId = statusId,
                StatusMessage = statusMessage
            });
        }
    }
}
