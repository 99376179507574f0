/*
 * Produces a PDMSCollectionReportDto for a GetAllPaymentsForPdmsQuery by forwarding the query to
 * the entity manager. The failure branch passes the manager's Data through rather than nulling it,
 * so whatever object the manager set accompanies the false flag and the "Transaction Unsuccessful
 * : " message. Success replaces the manager's message with "Transaction Successful.". The mapper
 * is held but unused.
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
    public class GetAllPaymentsForPdmsHandler : IHandlerWrapper<GetAllPaymentsForPdmsQuery, PDMSCollectionReportDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllPaymentsForPdmsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<PDMSCollectionReportDto>> Handle(GetAllPaymentsForPdmsQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllPaymentsForPdmsAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<PDMSCollectionReportDto>(query.Data, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<PDMSCollectionReportDto>(query.Data, true, "Transaction Successful.");
        }
    }
}
