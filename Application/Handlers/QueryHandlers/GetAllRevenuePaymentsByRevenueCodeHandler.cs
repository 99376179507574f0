/*
 * Lists payments for a revenue code, validating the code first and then rewrapping the entity
 * manager's result. On failure the message reads "Record not found : " plus the manager's message.
 * On success it reads "Record Found : " plus that message, not a fixed text. The mapper is stored
 * but unused.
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
    public class GetAllRevenuePaymentsByRevenueCodeHandler : IHandlerWrapper<GetAllRevenuePaymentsByRevenueCodeQuery, List<CollectionRevenuePaymentsDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllRevenuePaymentsByRevenueCodeHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionRevenuePaymentsDto>>> Handle(GetAllRevenuePaymentsByRevenueCodeQuery request, CancellationToken cancellationToken)
        {
            // A null, empty or whitespace-only RevenueCode returns a failed Response without
            // calling the entity manager.
            if (string.IsNullOrWhiteSpace(request.RevenueCode))
            {
                return new Response<List<CollectionRevenuePaymentsDto>>(null, false, "The request does not contain any valid Revenue Code. Kindly check and try again.");
            }

            var query = await _entityManager.GetAllRevenuePaymentsByRevenueCode(request, cancellationToken);
            if (!query.Succeeded)
            {
                // Every unsuccessful result is labelled "Record not found", whatever the cause;
                // the manager's message after the prefix is the only detail of why it failed.
                return new Response<List<CollectionRevenuePaymentsDto>>(null, false, "Record not found : " + query.Message);
            }
            return new Response<List<CollectionRevenuePaymentsDto>>(query.Data, true, "Record Found : " + query.Message);
        }
    }
}
