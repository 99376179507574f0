/*
 * Pulls payment details from finance through the entity manager and returns them as a list of
 * CollectionReportDto inside a Response.
 */
using System.Collections.Generic;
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
    public class GetPaymentDetailsQueryHandler : IHandlerWrapper<GetPaymentDetailsQuery, List<CollectionReportDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetPaymentDetailsQueryHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<List<CollectionReportDto>>> Handle(GetPaymentDetailsQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.GetPaymentDetailsFromFinance(request, cancellationToken);
            // On failure the list is replaced by null, so a failed flag never comes with data; the
            // manager's message is kept after the "Transaction Unsuccessful : " prefix. On success
            // the manager's message is discarded.
            if (result.Succeeded == false)
            {
                return new Response<List<CollectionReportDto>>(null, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<List<CollectionReportDto>>(result.Data, true, $"Transaction Successful.");
        }
    }
}
