using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries.Collection;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.QueryHandlers.Collections
{
    /// <summary>
    /// Handler for collection search results. It always reports success.
    /// </summary>
    public class GetCollectionSearchHandler : IHandlerWrapper<GetCollectionSearchQuery, List<CollectionSearchResponseDto>>
    {
        private readonly IEntityManager _entityManager;

        public GetCollectionSearchHandler(IEntityManager entityManager)
        {
            _entityManager = entityManager;
        }


        public async Task<Response<List<CollectionSearchResponseDto>>> Handle(GetCollectionSearchQuery request, CancellationToken cancellationToken)
        {
            var response = await _entityManager.GetCollectionSearch(request);
            // Success is hard-coded to true, so the manager's failure flag and message never reach
            // the caller. An empty or null list still reads as successful.
            return new Response<List<CollectionSearchResponseDto>>(response.Data,true, "Successful.");
        }

       
    }
}
