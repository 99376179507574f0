/*
 * Runs a collection search through the entity manager and wraps the list of
 * CollectionSearchResponseDto it returns in a new Response.
 */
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
    /// Handler for collection search results. A search that finds nothing reports the manager's
    /// failure and message.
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
            // On success the manager's message is swapped for the fixed text "Successful."; on
            // failure its message is kept. Data is passed through as the manager returned it in
            // both cases.
            return new Response<List<CollectionSearchResponseDto>>(response.Data, response.Succeeded, response.Succeeded ? "Successful." : response.Message);
        }

       
    }
}
