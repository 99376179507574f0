/*
 * Fetches road-taxes payment details on demand for one customer, chosen by CustomerId. A blank id
 * is refused before the manager is called; otherwise the manager's result becomes a
 * Response<RoadTaxesPaymentNotificationOnDemand>, with null data on failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Models.AutoRegPaymentNotification;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.QueryHandlers
{
    public class GetRoadTaxesPaymentDetailsBycustomerIdHandler : IHandlerWrapper<GetRoadTaxesPaymentDetailsBycustomerIdQuery, RoadTaxesPaymentNotificationOnDemand>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetRoadTaxesPaymentDetailsBycustomerIdHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<RoadTaxesPaymentNotificationOnDemand>> Handle(GetRoadTaxesPaymentDetailsBycustomerIdQuery request, CancellationToken cancellationToken)
        {

            // A CustomerId made only of whitespace trims to empty and is refused with null data.
            if (string.IsNullOrEmpty(request.CustomerId.Trim()))
            {
                return new Response<RoadTaxesPaymentNotificationOnDemand>(null, false, "The request does not contain any valid Customer Id.");
            }

            

            var result = await _entityManager.GetRoadTaxesPaymentDetailsBycustomerId(request.CustomerId,cancellationToken);
            if (result.Succeeded == false)
            {
                return new Response<RoadTaxesPaymentNotificationOnDemand>(null, false, "Transaction Unsuccessful : " + result.Message);
            }

            // On success the manager's own message is kept, and ?? turns a null message into an
            // empty string, so the response message is never null on this path.
            return new Response<RoadTaxesPaymentNotificationOnDemand>(result.Data, true, result.Message ?? "");
        }
    }
}
