/*
 * Returns revenues for a GetAllRevenueByAgencyIdForPaymentsQuery as a straight pass-through. The
 * query goes unchecked to the entity manager, and its Data, Succeeded flag and Message are placed
 * into the Response as they are. A failure gets no null-out of data and no message prefix. Only
 * the entity manager is injected.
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
    public class GetAllRevenueByAgencyIdForPaymentsHandler : IHandlerWrapper<GetAllRevenueByAgencyIdForPaymentsQuery, List<CollectionRevenueDto>>
    {
        private readonly IEntityManager _entityManager;

        public GetAllRevenueByAgencyIdForPaymentsHandler(IEntityManager entityManager)
        {
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionRevenueDto>>> Handle(GetAllRevenueByAgencyIdForPaymentsQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllRevenueByAgencyIdForPaymentsAsync(request, cancellationToken);
            return new Response<List<CollectionRevenueDto>>(query.Data, query.Succeeded, query.Message);
        }
    }
}
