/*
 * Looks up payment details for the payer named in a GetPaymentDetailsByPayerIdQuery and returns
 * them as a CollectionReportTaxSmartResponseDto inside a Response. No input checks happen here;
 * the query and token go straight to the entity manager.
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
    public class GetPaymentDetailsByPayerIdHandler : IHandlerWrapper<GetPaymentDetailsByPayerIdQuery, CollectionReportTaxSmartResponseDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetPaymentDetailsByPayerIdHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<CollectionReportTaxSmartResponseDto>> Handle(GetPaymentDetailsByPayerIdQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.GetAllPaymentDetailsByPayerIdAsync(request, cancellationToken);
            // The failure branch keeps result.Data and prefixes the manager's message; the success
            // branch also keeps result.Data but replaces the message with a fixed one.
            if (result.Succeeded == false)
            {
                return new Response<CollectionReportTaxSmartResponseDto>(result.Data, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<CollectionReportTaxSmartResponseDto>(result.Data, true, $"Transaction Successful.");
        }
    }
}
