/*
 * Looks up a revenue by its RevenueCode. A blank code is refused without calling the manager;
 * otherwise GetRevenueDetailsAsync returns a RevenueDetailsDto directly, and a null result is
 * treated as not found.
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
    public class GetRevenueDetailsHandler : IHandlerWrapper<GetRevenueDetailsQuery, RevenueDetailsDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetRevenueDetailsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<RevenueDetailsDto>> Handle(GetRevenueDetailsQuery request, CancellationToken cancellationToken)
        {
            // Trim makes a code made only of whitespace count as blank.
            if (string.IsNullOrEmpty(request.RevenueCode.Trim()))
            {
                return new Response<RevenueDetailsDto>(null, false, "The request does not contain any valid Revenue Code. Kindly check and try again.");
            }
            var result = await _entityManager.GetRevenueDetailsAsync(request);
            // Both messages end with a code: the requested one when nothing is found, e.g.
            // "Transaction Unsuccessful : R1" for code R1, and the code on the returned DTO when
            // something is found.
            if (result == null)
            {
                return new Response<RevenueDetailsDto>(null, false, "Transaction Unsuccessful : " + request.RevenueCode);
            }

            return new Response<RevenueDetailsDto>(result, true, "Transaction Successful : " + result.RevenueCode);
        }
    }
}
