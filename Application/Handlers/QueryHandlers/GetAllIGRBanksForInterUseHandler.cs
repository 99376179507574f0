/*
 * Returns the bank list for a GetAllIGRBanksForInterUseQuery by forwarding the query and token to
 * the entity manager's GetAllIGRBanksForInterNalUse. No request field is checked here, so the
 * query goes straight through. The result is rewrapped with null data and a prefixed message on
 * failure, or with the list and a fixed success message. The mapper is unused.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;

namespace Application.Handlers.QueryHandlers
{
    public class GetAllIGRBanksForInterUseHandler : IHandlerWrapper<GetAllIGRBanksForInterUseQuery, List<CollectionBankDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllIGRBanksForInterUseHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionBankDto>>> Handle(GetAllIGRBanksForInterUseQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllIGRBanksForInterNalUse(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionBankDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<CollectionBankDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
