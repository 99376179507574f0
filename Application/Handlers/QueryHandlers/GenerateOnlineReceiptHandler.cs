/*
 * Handles the online receipt query by passing it, with its cancellation token, to the entity
 * manager and repackaging the result as a Response. On failure the data is dropped and null is
 * returned. In both branches the manager's success flag and message pass through unchanged. The
 * injected mapper is stored but not used here.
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
    public class GenerateOnlineReceiptHandler : IHandlerWrapper<GenerateOnlineReceiptQuery, OnlinePaymentDetails>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GenerateOnlineReceiptHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<OnlinePaymentDetails>> Handle(GenerateOnlineReceiptQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GenerateOnlineReceiptAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<OnlinePaymentDetails>(null, query.Succeeded, query.Message);
            }
            return new Response<OnlinePaymentDetails>(query.Data, query.Succeeded, query.Message);
        }
    }
}
