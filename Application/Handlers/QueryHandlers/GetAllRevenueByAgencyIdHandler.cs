/*
 * Lists the revenues of one agency. An AgencyId of 0 ends the call with a failed Response before
 * the entity manager is reached. Otherwise the manager's result is rewrapped: null data and a
 * "Transaction Unsuccessful : " prefix on failure, or the list and "Transaction Successful." on
 * success. The mapper is stored but unused.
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
    public class GetAllRevenueByAgencyIdHandler : IHandlerWrapper<GetAllRevenueByAgencyIdQuery, List<CollectionRevenueDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllRevenueByAgencyIdHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionRevenueDto>>> Handle(GetAllRevenueByAgencyIdQuery request, CancellationToken cancellationToken)
        {
            // Only the exact value 0 is rejected; any nonzero AgencyId passes this check and
            // reaches the entity manager.
            if (request.AgencyId == 0)
            {
                return new Response<List<CollectionRevenueDto>>(null, false, "The request does not contain any valid Agency Id. Kindly check and try again.");
            }

            var query = await _entityManager.GetAllRevenueByAgencyId(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionRevenueDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }

            return new Response<List<CollectionRevenueDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
