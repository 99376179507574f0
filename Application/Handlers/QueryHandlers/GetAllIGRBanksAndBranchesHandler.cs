/*
 * Returns the bank-and-branch list from the entity manager, wrapped in a Response. Neither the
 * request nor the cancellation token is passed on, because GetAllCollectionBankAndBranch is called
 * with no arguments; no field of the query affects the lookup. Failure gives null data with a
 * "Transaction Unsuccessful : " prefix, and success gives the list with "Transaction Successful.".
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
    public class GetAllIGRBanksAndBranchesHandler : IHandlerWrapper<GetAllIGRBanksAndBranchesQuery, List<CollectionBankAndBranchDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllIGRBanksAndBranchesHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionBankAndBranchDto>>> Handle(GetAllIGRBanksAndBranchesQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllCollectionBankAndBranch();
            if (!query.Succeeded)
            {
                return new Response<List<CollectionBankAndBranchDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<CollectionBankAndBranchDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
