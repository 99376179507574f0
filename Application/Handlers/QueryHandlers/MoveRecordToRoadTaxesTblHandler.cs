/*
 * Moves a customer's record into the road-taxes table by CustomerId through the entity manager;
 * the response carries only a success flag and message, with null data in every branch.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.QueryHandlers
{
    public class MoveRecordToRoadTaxesTblHandler : IHandlerWrapper<MoveRecordToRoadTaxesTblQuery, string>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public MoveRecordToRoadTaxesTblHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<string>> Handle(MoveRecordToRoadTaxesTblQuery request, CancellationToken cancellationToken)
        {
            // A whitespace-only CustomerId trims to empty, so nothing is moved and a failure comes
            // back.
            if (string.IsNullOrEmpty(request.CustomerId.Trim()))
            {
                return new Response<string>(null, false, "The request does not contain any valid Customer Id.");
            }

            var result = await _entityManager.MoveRecordToRoadTaxesTblByCustomerId(request.CustomerId, cancellationToken);
            if (result.Succeeded == false)
            {
                return new Response<string>(null, false, "Transaction Unsuccessful : " + result.Message);
            }

            // Success keeps the manager's message, with ?? replacing null by "" so callers get a
            // string either way.
            return new Response<string>(null, true, result.Message ?? "");
        }
    }
}
