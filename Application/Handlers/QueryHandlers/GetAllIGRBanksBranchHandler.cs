/*
 * Lists the branches for a bank code. A null, empty or whitespace-only BankCode is rejected with a
 * failed Response before any lookup. Otherwise the query goes to the entity manager, and its
 * result is rewrapped: null data and a "Transaction Unsuccessful : " prefix on failure, or the
 * list and "Transaction Successful." on success. The mapper is stored but not used.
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
    public class GetAllIGRBanksBranchHandler : IHandlerWrapper<GetAllIGRBanksBranchQuery, List<CollectionBankBranchDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllIGRBanksBranchHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionBankBranchDto>>> Handle(GetAllIGRBanksBranchQuery request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(request.BankCode))
            {
                return new Response<List<CollectionBankBranchDto>>(null, false, "The request does not contain any valid Bank Code. Kindly check and try again.");
            }

            // Only BankCode is validated here; any other query fields reach the entity manager
            // unchecked.
            var query = await _entityManager.GetAllIGRBanksBranch(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionBankBranchDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<CollectionBankBranchDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
