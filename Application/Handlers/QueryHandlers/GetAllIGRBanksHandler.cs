/*
 * Returns the banks for a GetAllIGRBanksQuery by forwarding it unchecked to the entity manager's
 * GetAllIGRBanks. A failed result becomes null data, a false flag and "Transaction Unsuccessful :
 * " plus the manager's message. A successful one passes its list through with "Transaction
 * Successful.", discarding the manager's own message. The mapper is stored but unused.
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
    public class GetAllIGRBanksHandler : IHandlerWrapper<GetAllIGRBanksQuery, List<CollectionBankDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllIGRBanksHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionBankDto>>> Handle(GetAllIGRBanksQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllIGRBanks(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionBankDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<CollectionBankDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
