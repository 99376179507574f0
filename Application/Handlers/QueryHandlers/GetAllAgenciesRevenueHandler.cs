/*
 * Fetches revenue figures for all agencies through the entity manager and wraps them in a Response
 * with fixed wording. A failed lookup yields null data, a false flag and the manager's message
 * after a "Transaction Unsuccessful : " prefix. A successful one passes the list through with
 * "Transaction Successful.", and the manager's own message is discarded. The mapper is held but
 * unused.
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
    public class GetAllAgenciesRevenueHandler : IHandlerWrapper<GetAllAgenciesRevenueQuery, List<AgenciesRevenueDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllAgenciesRevenueHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<AgenciesRevenueDto>>> Handle(GetAllAgenciesRevenueQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllAgenciesRevenueAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<AgenciesRevenueDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<AgenciesRevenueDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
