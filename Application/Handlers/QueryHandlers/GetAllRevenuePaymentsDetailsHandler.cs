/*
 * Returns revenue payment details as a list of CollectionRevenueAgenciesDto for a caller that
 * supplies a secret key. The key is only checked for presence here; the entity manager receives
 * the whole query and decides the outcome, and the handler wraps that outcome with a success or
 * failure message.
 */
using System.Collections.Generic;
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
    public class GetAllRevenuePaymentsDetailsHandler : IHandlerWrapper<GetAllRevenuePaymentsDetailsQuery, List<CollectionRevenueAgenciesDto>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllRevenuePaymentsDetailsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<List<CollectionRevenueAgenciesDto>>> Handle(GetAllRevenuePaymentsDetailsQuery request, CancellationToken cancellationToken)
        {

            // A missing key, or one made only of spaces, gets this failure response.
            if (string.IsNullOrEmpty(request.SecretKey?.Trim()))
            {
                return new Response<List<CollectionRevenueAgenciesDto>>(null, false, "The request does not contain any valid Secret Key. Kindly check and try again.");
            }

            var result = await _entityManager.GetAllRevenuePaymentsDetails(request, cancellationToken);
            // On failure the data is set to null whatever the manager returned, and its message
            // follows "Transaction Unsuccessful : ". On success the manager's message is replaced
            // by a fixed one.
            if (result.Succeeded == false)
            {
                return new Response<List<CollectionRevenueAgenciesDto>>(null, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<List<CollectionRevenueAgenciesDto>>(result.Data, true, $"Transaction Successful.");
        }
    }

}
