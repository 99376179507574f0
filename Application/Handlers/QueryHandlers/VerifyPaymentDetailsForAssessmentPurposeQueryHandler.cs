/*
 * Verifies payment details for assessment purposes by passing the query and token to the entity
 * manager and copying its PaymentDetails data, success flag and message into a new Response. Any
 * checking or message wording is left to VerifyPaymentDetailsForAssessmentPurposeAsync; this
 * handler adds none.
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
    public class VerifyPaymentDetailsForAssessmentPurposeQueryHandler : IHandlerWrapper<VerifyPaymentDetailsForAssessmentPurposeQuery, PaymentDetails>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public VerifyPaymentDetailsForAssessmentPurposeQueryHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<PaymentDetails>> Handle(VerifyPaymentDetailsForAssessmentPurposeQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.VerifyPaymentDetailsForAssessmentPurposeAsync(request, cancellationToken);
            return new Response<PaymentDetails>(result.Data, result.Succeeded, result.Message);
        }
    }
}
