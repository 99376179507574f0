/*
 * Fetches the PDMS road-taxes report from the entity manager and wraps it in a Response, passing
 * the query and cancellation token through unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;
using MediatR;


namespace Application.Handlers.QueryHandlers
{
    public class GetAllRoadTaxesForPdmsHandler : IHandlerWrapper<DownloadAllRoadTaxesPdmsQuery, PDMSRoadTaxesReport>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllRoadTaxesForPdmsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<PDMSRoadTaxesReport>> Handle(DownloadAllRoadTaxesPdmsQuery request, CancellationToken cancellationToken)
        {
            
            var result = await _entityManager.GetAllRoadTaxesForPdmsAsync(request, cancellationToken);
            // Succeeded == false sends the manager's message after "Transaction Unsuccessful : "
            // while keeping result.Data; any other outcome reports the fixed success text and
            // drops the manager's message.
            if (result.Succeeded == false)
            {
                return new Response<PDMSRoadTaxesReport>(result.Data, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<PDMSRoadTaxesReport>(result.Data,true, $"Transaction Successful.");
        }
    }
}
