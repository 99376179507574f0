/*
 * Retrieves collection report rows for a GetAllPaymentsPendingPayersLedgerPushQuery from the
 * entity manager and wraps them in a Response. The query is forwarded without any check. Failure
 * yields null data and "Transaction Unsuccessful : " followed by the manager's message. Success
 * returns the list with "Transaction Successful.", dropping the manager's message. The mapper is
 * held but unused.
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
    public class GetAllPaymentsPendingPayersLedgerPushHandler : IHandlerWrapper<GetAllPaymentsPendingPayersLedgerPushQuery, List<CollectionReportDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllPaymentsPendingPayersLedgerPushHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<List<CollectionReportDto>>> Handle(GetAllPaymentsPendingPayersLedgerPushQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllPaymentsPendingPayersLedgerPushAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<List<CollectionReportDto>>(null, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<List<CollectionReportDto>>(query.Data, true, "Transaction Successful.");
        }
    }
}
