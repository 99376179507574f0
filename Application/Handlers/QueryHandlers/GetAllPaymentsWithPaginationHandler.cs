/*
 * Builds a PDMSCollectionReportDto for a GetAllPaymentsWithPaginationQuery by forwarding it to the
 * entity manager; no field of the query is checked here. Both branches return the manager's Data,
 * even on failure. Only the flag and message differ: false with a "Transaction Unsuccessful : "
 * prefix, or true with "Transaction Successful.". The mapper is stored but unused.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;

namespace Application.Handlers.QueryHandlers
{
    public class GetAllPaymentsWithPaginationHandler : IHandlerWrapper<GetAllPaymentsWithPaginationQuery, PDMSCollectionReportDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllPaymentsWithPaginationHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<PDMSCollectionReportDto>> Handle(GetAllPaymentsWithPaginationQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllPaymentsWithPaginationAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<PDMSCollectionReportDto>(query.Data, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<PDMSCollectionReportDto>(query.Data, true, "Transaction Successful.");
        }
    }
}
