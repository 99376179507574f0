/*
 * Verifies receipt details through the entity manager and returns a VerifyReceiptsDetailsResponse
 * inside a Response.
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
    public class VerifyReceiptsDetailsHandler : IHandlerWrapper<VerifyReceiptsDetailsQuery, VerifyReceiptsDetailsResponse>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public VerifyReceiptsDetailsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<VerifyReceiptsDetailsResponse>> Handle(VerifyReceiptsDetailsQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.VerifyReceiptsDetails(request, cancellationToken);

            // Success is decided only by whether Data is null, not by any flag on the result; null
            // Data gives a failure without the manager's message, and any non-null Data counts as
            // success.
            if (result.Data == null)
            {
                return new Response<VerifyReceiptsDetailsResponse>(null, false, "Transaction Unsuccessful");
            }

            return new Response<VerifyReceiptsDetailsResponse>(result.Data, true, $"Transaction Successful.");
        }
    }
}
