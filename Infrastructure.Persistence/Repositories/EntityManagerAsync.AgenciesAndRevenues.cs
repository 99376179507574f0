/*
 * Reads collection agencies and revenues for payment flows and returns each result in a Response
 * that carries a success flag, a message and a list. The agency lookup runs raw SQL through
 * _dapper against _appSettings.DefaultConnection. The revenue lookups query _context with EF Core
 * and then either map the entities through _mapper or join and project them in memory. The methods
 * share no state other than these members, so they can be called in any order. The first four
 * methods report an empty result as Succeeded false with an empty list rather than null, while
 * GetAllRevenuePaymentsDetails reports success even when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Persistence.Repositories
{
    public partial class EntityManagerAsync : IEntityManager
    {
        /// <summary>
        /// Returns the agencies that own at least one active, non-internal revenue of the kind
        /// selected by request.Mode. MerchantCode is used only in the message and does not filter
        /// anything.
        /// </summary>
        public async Task<Response<List<CollectionAgencyDto>>> GetAllAgencyForPaymentAsync(GetAllAgencyForPaymentQuery request, CancellationToken cancellationToken)
        {
            // On the not-found path the caller gets this empty list, not null.
            List<CollectionAgencyDto> emptyData = new List<CollectionAgencyDto>();
            Response<List<CollectionAgencyDto>> response = new();

            List<CollectionAgencyDto> data = new List<CollectionAgencyDto>();

            // Mode picks the SQL: 1 means bill validation off and payer validation on, 2 means
            // bill validation on and payer validation off, and 3 means validation is optional.
            // Modes 1 to 3 join revenues to agencies, so an agency with no matching revenue is
            // dropped. Any other value, such as 0 or 5, lists every active, non-internal agency
            // whether or not it has revenues.
            string query = (request.Mode == 1)
           ? @"SELECT DISTINCT b.AgencyId, b.AgencyCode, b.AgencyName FROM [Collection].[CollectionRevenue] a INNER JOIN [Collection].[CollectionAgency] b on a.AgencyId = b.AgencyId WHERE a.BillValidationRequired = '0' AND a.PayerValidationRequired = '1' AND a.IsActive = '1' and a.isInternal = '0'"
           : (request.Mode == 2)
           ? @"SELECT DISTINCT b.AgencyId, b.AgencyCode, b.AgencyName FROM [Collection].[CollectionRevenue] a INNER JOIN [Collection].[CollectionAgency] b on a.AgencyId = b.AgencyId WHERE a.BillValidationRequired = '1' AND a.PayerValidationRequired = '0' AND a.IsActive = '1' and a.isInternal = '0'"
           : (request.Mode == 3)
           ? @"SELECT DISTINCT b.AgencyId, b.AgencyCode, b.AgencyName FROM [Collection].[CollectionRevenue] a INNER JOIN [Collection].[CollectionAgency] b on a.AgencyId = b.AgencyId WHERE a.ValidationIsOptional = '1' AND a.IsActive = '1' AND a.isInternal = '0'"
           : @"SELECT DISTINCT AgencyId, AgencyCode, AgencyName FROM [Collection].[CollectionAgency] WHERE IsActive = '1' AND isInternal = '0'";
            
            // The Dapper call runs synchronously, and Task.FromResult only wraps its finished
            // list, so awaiting it does not make the database call asynchronous. No parameters are
            // passed because the SQL contains no user input.
            data = await Task.FromResult<List<CollectionAgencyDto>>(_dapper.GetAll<CollectionAgencyDto>(query, null, System.Data.CommandType.Text, _appSettings.DefaultConnection)).ConfigureAwait(false);

            // With no rows the method fails rather than returning an empty success.
            if (!data.Any())
            {
                response.Succeeded = false;
                response.Message = $"Record not found for Merchant Code : {request.MerchantCode}";
                response.Data = emptyData;
                return response;
            }

            response.Succeeded = true;
            response.Message = $"Transaction Successful for Merchant Code : {request.MerchantCode}";
            // The SQL is already DISTINCT, so this step mainly orders agencies by name before
            // returning them.
            response.Data = data.Distinct().OrderBy(x => x.AgencyName).ToList();
            return response;
        }

        /// <summary>
        /// Lists the active, non-internal revenues of one agency. InvoicePurpose narrows the list
        /// further.
        /// </summary>
        public async Task<Response<List<CollectionRevenueDto>>> GetAllRevenueByAgencyId(GetAllRevenueByAgencyIdQuery request, CancellationToken cancellationToken)
        {
            List<CollectionRevenueDto> emptyData = new List<CollectionRevenueDto>();
            Response<List<CollectionRevenueDto>> response = new();

            // For invoices a revenue qualifies if bill validation is off OR payer validation is
            // on. A revenue with both flags true is kept, and one with bill validation on and
            // payer validation off is dropped.
            if (request.InvoicePurpose)
            {
                // The filter runs in the database, and only matching rows are loaded.
                var dataCheck = await _context.CollectionRevenues
                    .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false && (x.BillValidationRequired == false || x.PayerValidationRequired == true))
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (!dataCheck.Any())
                {
                    response.Succeeded = false;
                    response.Message = $"Record not found for Agency Id : {request.AgencyId}";
                    response.Data = emptyData;
                    return response;
                }

                var data = _mapper.Map<List<CollectionRevenueDto>>(dataCheck);
                response.Succeeded = true;
                response.Message = $"Transaction Successful for Agency Id : {request.AgencyId}";
                response.Data = data;
                return response;
            }

            // Without InvoicePurpose, every active, non-internal revenue of the agency is
            // returned, whatever its validation flags.
            var resultCheck = await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            if (!resultCheck.Any())
            {
                response.Succeeded = false;
                response.Message = $"Record not found for Agency Id : {request.AgencyId}";
                response.Data = emptyData;
                return response;
            }

            var result = _mapper.Map<List<CollectionRevenueDto>>(resultCheck);
            response.Succeeded = true;
            response.Message = $"Transaction Successful for Agency Id : {request.AgencyId}";
            response.Data = result;
            return response;
        }

        /// <summary>
        /// Lists an agency's revenues for a payment mode, using the active
        /// PaymentOnlineRevenueExceptions codes to split revenues between mode 4 and the other
        /// filtered modes.
        /// </summary>
        public async Task<Response<List<CollectionRevenueDto>>> GetAllRevenueByAgencyIdForPaymentsAsync(GetAllRevenueByAgencyIdForPaymentsQuery request, CancellationToken cancellationToken)
        {
            List<CollectionRevenueDto> emptyData = new List<CollectionRevenueDto>();
            Response<List<CollectionRevenueDto>> response = new();

            // These codes are loaded first because every mode from 1 to 4 filters on them. EF Core
            // turns Contains on this list into an IN clause in the SQL.
            var PayeWhtBackDutyRevenueList = await _context.PaymentOnlineRevenueExceptions
                .Where(x => x.IsActive == true).Select(y => y.RevenueCode)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Mode 4 returns only revenues whose codes are in the exception list, so an empty list
            // can never match and the method fails early. For modes 1 to 3 an empty list excludes
            // nothing.
            if (!PayeWhtBackDutyRevenueList.Any())
            {
                if (request.Mode == 4)
                {
                    response.Succeeded = false;
                    response.Message = $"Revenue is yet to be set up for the is mode {request.Mode}. Record not found for Agency Id : {request.AgencyId}";
                    response.Data = emptyData;
                    return response;
                }
            }

            // Modes 1 and 4 use the same validation filter, but mode 1 excludes the exception
            // codes and mode 4 keeps only them. Mode 2 checks only BillValidationRequired, and
            // mode 3 checks ValidationIsOptional. Any other mode ignores both the validation flags
            // and the exception list.
            var resultCheck = request.Mode switch
            {
                1 => await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false && x.BillValidationRequired == false && x.PayerValidationRequired == true && !PayeWhtBackDutyRevenueList.Contains(x.RevenueCode))
                .ToListAsync(cancellationToken).ConfigureAwait(false),

                2 => await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false && x.BillValidationRequired == true && !PayeWhtBackDutyRevenueList.Contains(x.RevenueCode))
                .ToListAsync(cancellationToken).ConfigureAwait(false),

                3 => await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false && x.ValidationIsOptional == true && !PayeWhtBackDutyRevenueList.Contains(x.RevenueCode))
                .ToListAsync(cancellationToken).ConfigureAwait(false),

                4 => await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false && x.BillValidationRequired == false && x.PayerValidationRequired == true && PayeWhtBackDutyRevenueList.Contains(x.RevenueCode))
                .ToListAsync(cancellationToken).ConfigureAwait(false),

                _ => await _context.CollectionRevenues
                .Where(x => x.AgencyId == request.AgencyId && x.IsActive == true && x.isInternal == false)
                .ToListAsync(cancellationToken).ConfigureAwait(false),
            };

            // This is reached for modes 1 to 3 and others even when the exception list was empty,
            // and it fails only if the chosen filter found no rows.
            if (!resultCheck.Any())
            {
                response.Succeeded = false;
                response.Message = $"Record not found for Agency Id : {request.AgencyId}";
                response.Data = emptyData;
                return response;
            }

            var result = _mapper.Map<List<CollectionRevenueDto>>(resultCheck);
            response.Succeeded = true;
            response.Message = $"Transaction Successful for Agency Id : {request.AgencyId}";
            response.Data = result;
            return response;
        }

        /// <summary>
        /// Returns the active, non-internal revenues with a given RevenueCode, mapped to the
        /// payments DTO. The result is a list, so more than one row can come back if the code
        /// repeats.
        /// </summary>
        public async Task<Response<List<CollectionRevenuePaymentsDto>>> GetAllRevenuePaymentsByRevenueCode(GetAllRevenuePaymentsByRevenueCodeQuery request, CancellationToken cancellationToken)
        {
            List<CollectionRevenuePaymentsDto> emptyData = new List<CollectionRevenuePaymentsDto>();
            Response<List<CollectionRevenuePaymentsDto>> response = new();

            // The match on RevenueCode is exact, and no trimming or case folding is done here.
            var resultCheck = await _context.CollectionRevenues
                .Where(x => x.RevenueCode == request.RevenueCode && x.IsActive == true && x.isInternal == false)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            if (!resultCheck.Any())
            {
                response.Succeeded = false;
                response.Message = $"Record not found for Revenue Code : {request.RevenueCode}";
                response.Data = emptyData;
                return response;
            }

            var result = _mapper.Map<List<CollectionRevenuePaymentsDto>>(resultCheck);
            response.Succeeded = true;
            response.Message = $"Transaction Successful for Revenue Code : {request.RevenueCode}";
            response.Data = result;
            return response;
        }

        /// <summary>
        /// Builds a revenue-and-agency list for a payment provider. The provider is identified by
        /// request.SecretKey, and the agencies listed for it in PaymentProviderAgencyExceptions are
        /// hidden.
        /// </summary>
        public async Task<Response<List<CollectionRevenueAgenciesDto>>> GetAllRevenuePaymentsDetails(GetAllRevenuePaymentsDetailsQuery request, CancellationToken cancellationToken)
        {
            Response<List<CollectionRevenueAgenciesDto>> response = new();

            // The literal is already lowercase and has no spaces, so the ToLowerInvariant and Trim
            // calls below leave it as "true". request.Purpose itself is not normalized, so "True"
            // or " true" skips both Purpose branches.
            string purposeDenotion = "true";
            // All active, non-internal revenues are loaded into memory, and the joins below run as
            // LINQ to Objects on these lists.
            var revenueResult = await _context.CollectionRevenues
                .Where(x => x.IsActive == true && x.isInternal == false)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Agencies are filtered only on isInternal and not on IsActive, so a revenue under an
            // inactive agency still appears.
            var agencyResult = await _context.CollectionAgencys
                .Where(x => x.isInternal == false)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // These are the agency codes to hide for this SecretKey. If the key matches no active
            // row, the list is empty and no agency is hidden.
            List<string> paymentProviderAgencyExceptionList = await _context.PaymentProviderAgencyExceptions
                .Where(x => x.SecretKey == request.SecretKey && x.IsActive == true).Select(y => y.AgencyCode)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // With Purpose "true" and a RevenueCode, the result is every agency pairing for that
            // single revenue code. The validation flags and the amount are filled in.
            if (!string.IsNullOrEmpty(request.Purpose) && (request.Purpose == purposeDenotion.ToLowerInvariant().Trim())
                && !string.IsNullOrEmpty(request.RevenueCode))
            {
                // This is an inner join on AgencyId, so a revenue whose agency is internal or
                // absent is dropped. MaximumAmountAllowed is filled from the entity's
                // MinimunAmount.
                var revenueAgencies = (from o in revenueResult
                                     join t in agencyResult on o.AgencyId equals t.AgencyId
                                     select new { o, t })
                                     .Where(a => a.o.RevenueCode == request.RevenueCode)
                                     .Select(a => new CollectionRevenueAgenciesDto
                                     {
                                         AgencyCode = a.t.AgencyCode,
                                         AgencyName = a.t.AgencyName,
                                         RevenueCode = a.o.RevenueCode,
                                         RevenueName = a.o.RevenueName,
                                         MaximumAmountAllowed = a.o.MinimunAmount,
                                         BillValidationRequired = a.o.BillValidationRequired,
                                         PayerValidationRequired = a.o.PayerValidationRequired
                                     });

                // Example: revenues R1 under agency A and R2 under agency B, with B's code in the
                // exception list, leave only the R1/A row.
                if (paymentProviderAgencyExceptionList.Any())
                {
                    revenueAgencies = revenueAgencies.Where(t => !paymentProviderAgencyExceptionList.Contains(t.AgencyCode));
                }

                // This is a field-for-field copy of the projection, ordered by agency name. A
                // revenue code that matches nothing gives an empty list with Succeeded true.
                var result = revenueAgencies.Select(g => new CollectionRevenueAgenciesDto
                {
                    AgencyCode = g.AgencyCode,
                    AgencyName = g.AgencyName,
                    RevenueCode = g.RevenueCode,
                    RevenueName = g.RevenueName,
                    MaximumAmountAllowed = g.MaximumAmountAllowed,
                    BillValidationRequired = g.BillValidationRequired,
                    PayerValidationRequired = g.PayerValidationRequired
                }).OrderBy(x => x.AgencyName).ToList();

                response.Succeeded = true;
                response.Message = $"Transaction Successful for Revenue Code : {request.RevenueCode}";
                response.Data = result.ToList();
                return response;
            }

            // With Purpose "true" and no RevenueCode, every revenue and agency pair is returned
            // with the full set of fields.
            if (!string.IsNullOrEmpty(request.Purpose) && (request.Purpose == purposeDenotion.ToLowerInvariant().Trim()))
            {
                // These are the same join and field mapping as the branch above, but without the
                // RevenueCode filter.
                var revenueAgencies = (from o in revenueResult
                                     join t in agencyResult on o.AgencyId equals t.AgencyId
                                     select new CollectionRevenueAgenciesDto
                                     {
                                         AgencyCode = t.AgencyCode,
                                         AgencyName = t.AgencyName,
                                         RevenueCode = o.RevenueCode,
                                         RevenueName = o.RevenueName,
                                         MaximumAmountAllowed = o.MinimunAmount,
                                         BillValidationRequired = o.BillValidationRequired,
                                         PayerValidationRequired = o.PayerValidationRequired
                                     });

                // The exception filter applies only when the provider has hidden agencies.
                if (paymentProviderAgencyExceptionList.Any())
                {
                    revenueAgencies = revenueAgencies.Where(t => !paymentProviderAgencyExceptionList.Contains(t.AgencyCode));
                }

                // The rows are sorted by AgencyName, and the repeated OrderBy gives the same
                // order.
                var result = revenueAgencies.Select(g => new CollectionRevenueAgenciesDto
                {
                    AgencyCode = g.AgencyCode,
                    AgencyName = g.AgencyName,
                    RevenueCode = g.RevenueCode,
                    RevenueName = g.RevenueName,
                    MaximumAmountAllowed = g.MaximumAmountAllowed,
                    BillValidationRequired = g.BillValidationRequired,
                    PayerValidationRequired = g.PayerValidationRequired
                }).OrderBy(x => x.AgencyName).ToList().OrderBy(x => x.AgencyName);

                response.Succeeded = true;
                response.Message = $"Transaction Successful for Revenue Code : {request.RevenueCode}";
                response.Data = result.ToList();
                return response;
            }

            // When Purpose is absent or not exactly "true", the same join runs over all revenues.
            var resultCheck = (from o in revenueResult
                               join t in agencyResult on o.AgencyId equals t.AgencyId
                               select new CollectionRevenueAgenciesDto
                               {
                                   AgencyCode = t.AgencyCode,
                                   AgencyName = t.AgencyName,
                                   RevenueCode = o.RevenueCode,
                                   RevenueName = o.RevenueName,
                                   MaximumAmountAllowed = o.MinimunAmount,
                                   BillValidationRequired = o.BillValidationRequired,
                                   PayerValidationRequired = o.PayerValidationRequired
                               });

            if (paymentProviderAgencyExceptionList.Any())
            {
                resultCheck = resultCheck.Where(t => !paymentProviderAgencyExceptionList.Contains(t.AgencyCode));
            }

            // Only the agency and revenue codes and names are copied. MaximumAmountAllowed and the
            // validation flags keep their default values in this branch.
            var finalResult = resultCheck.Select(g => new CollectionRevenueAgenciesDto
            {
                AgencyCode = g.AgencyCode,
                AgencyName = g.AgencyName,
                RevenueCode = g.RevenueCode,
                RevenueName = g.RevenueName
            }).OrderBy(x => x.AgencyName)
              .ToList();

            // This succeeds even when the list is empty. The message echoes RevenueCode, which may
            // be null or empty here.
            response.Succeeded = true;
            response.Message = $"Transaction Successful for Revenue Code : {request.RevenueCode}";
            response.Data = finalResult;
            return response;
        }
    }
}
