/*
 * Retrieves payments for an external party through the entity manager and wraps the
 * PaymentsPulledDto result, passing the query and cancellation token through unchanged.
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
    public class GetPaymentsForExternalPartyHandler : IHandlerWrapper<GetPaymentsForExternalPartyQuery, PaymentsPulledDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetPaymentsForExternalPartyHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<PaymentsPulledDto>> Handle(GetPaymentsForExternalPartyQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.GetPaymentsForExternalPartyAsync(request, cancellationToken);
            // Data is kept in both branches; only the message differs, the manager's text with a
            // prefix on failure and the fixed "Transaction Successful." otherwise.
            if (result.Succeeded == false)
            {
                return new Response<PaymentsPulledDto>(result.Data, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<PaymentsPulledDto>(result.Data, true, $"Transaction Successful.");
        }
    }
}
