/*
 * Lists collection agencies for a merchant code, checking the code before any data access. A blank
 * code returns a failed Response at once, so the entity manager is never called. Otherwise the
 * manager's result is rewrapped: null data and a "Transaction Unsuccessful : " prefix on failure,
 * or the list with "Transaction Successful." on success. The mapper is stored but unused.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;

namespace Application.Handlers.QueryHandlers
{
    public class GetAllAgencyByMerchantCodeHandler : IHandlerWrapper<GetAllAgencyByMerchantCodeQuery, List<CollectionAgencyDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllAgencyByMerchantCodeHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionAgencyDto>>> Handle(GetAllAgencyByMerchantCodeQuery request, CancellationToken cancellationToken)
        {
            // Whitespace-only values such as "   " are rejected here, as well as null and "".
            if (string.IsNullOrWhiteSpace(request.MerchantCode))
            {
                return new Response<List<CollectionAgencyDto>>(null, false, "The request does not contain any valid Merchant Code. Kindly check and try again.");
            }

            var query = await _entityManager.GetAllAgencyByMerchantCode(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionAgencyDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }

            return new Response<List<CollectionAgencyDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
