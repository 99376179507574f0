/*
 * Lists all FRSC vehicle-ownership records as Domain FRSCVehicleOwnership entities, taken from the
 * entity manager and wrapped in a Response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;
using Domain.Entities;
using MediatR;

namespace Application.Handlers.QueryHandlers
{
    public class ViewAllFRSCVehicleOwnershipHandler : IHandlerWrapper<ViewAllFRSCVehicleOwnershipQuery, List<FRSCVehicleOwnership>>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public ViewAllFRSCVehicleOwnershipHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<List<FRSCVehicleOwnership>>> Handle(ViewAllFRSCVehicleOwnershipQuery request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.ViewAllFRSCVehicleOwnershipDetails(request, cancellationToken);
            // A failed lookup sets the data to null and prefixes the manager's message; a
            // successful one returns the list with a fixed message. The entities are returned as
            // they come, with no mapping to a DTO here.
            if (result.Succeeded == false)
            {
                return new Response<List<FRSCVehicleOwnership>>(null, false, "Transaction Unsuccessful : " + result.Message);
            }

            return new Response<List<FRSCVehicleOwnership>>(result.Data, true, $"Transaction Successful.");
        }
    }
}
