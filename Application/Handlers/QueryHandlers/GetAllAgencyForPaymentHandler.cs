/*
 * Returns the collection agencies offered for payment under a given merchant code. A null, empty
 * or whitespace-only merchant code ends the call with a failed Response before the entity manager
 * is reached. Otherwise the manager's result is rewrapped: null data and a "Transaction
 * Unsuccessful : " prefix on failure, or the list with "Transaction Successful." on success.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;

namespace Application.Handlers.QueryHandlers
{
    public class GetAllAgencyForPaymentHandler : IHandlerWrapper<GetAllAgencyForPaymentQuery, List<CollectionAgencyDto>>
    {
        private readonly IEntityManager _entityManager;

        public GetAllAgencyForPaymentHandler(IEntityManager entityManager)
        {
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionAgencyDto>>> Handle(GetAllAgencyForPaymentQuery request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(request.MerchantCode))
            {
                return new Response<List<CollectionAgencyDto>>(null, false, "The request does not contain any valid Merchant Code. Kindly check and try again.");
            }

            // The whole query object is forwarded; this handler checks nothing beyond the merchant
            // code.
            var query = await _entityManager.GetAllAgencyForPaymentAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionAgencyDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }

            return new Response<List<CollectionAgencyDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
