/*
 * Fetches the PDMS road-taxes details report from the entity manager and wraps it in a Response
 * with either a fixed success message or the manager's message behind a failure prefix.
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
    public class GetAllRoadTaxesDetailsForPdmsHandler : IHandlerWrapper<DownloadAllRoadTaxesDetailsPdmsQuery, PDMSRoadTaxesDetailsReport>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllRoadTaxesDetailsForPdmsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<PDMSRoadTaxesDetailsReport>> Handle(DownloadAllRoadTaxesDetailsPdmsQuery request, CancellationToken cancellationToken)
        {
           
            var result = await _entityManager.GetAllRoadTaxesDetailsForPdmsAsync(request, cancellationToken);
            // Whatever the manager returned as Data is kept even when Succeeded is false, so a
            // caller has to check the flag before trusting the report.
            if (result.Succeeded == false)
            {
                return new Response<PDMSRoadTaxesDetailsReport>(result.Data, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<PDMSRoadTaxesDetailsReport>(result.Data, true, $"Transaction Successful.");
        }
    }
}
