/*
 * Verifies payment details by handing the query to the entity manager and rebuilding its result as
 * a Response<PaymentDetails> with the same data, success flag and message.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Models;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;
using MediatR;


namespace Application.Handlers.QueryHandlers
{
    public class VerifyPaymentDetailsHandler : IHandlerWrapper<VerifyPaymentDetailsQuery, PaymentDetails>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public VerifyPaymentDetailsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<PaymentDetails>> Handle(VerifyPaymentDetailsQuery request, CancellationToken cancellationToken)
        {
            // No prefix is added to the message here, so callers see the manager's wording as it
            // is.
            var result = await _entityManager.VerifyPaymentDetailsAsync(request, cancellationToken);
            return new Response<PaymentDetails>(result.Data, result.Succeeded, result.Message);
        }
    }
}
