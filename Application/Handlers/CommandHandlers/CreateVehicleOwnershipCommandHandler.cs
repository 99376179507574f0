/*
 * Asks the entity manager to create vehicle proof-of-ownership records for a
 * CreateVehicleOwnershipCommand and repackages the result as a Response holding a list of
 * CreateVehicleOwnershipResponse.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Commands;
using Application.Wrappers;
using MediatR;

namespace Application.Handlers.CommandHandlers
{
    public class CreateVehicleOwnershipCommandHandler : IHandlerWrapper<CreateVehicleOwnershipCommand, List<CreateVehicleOwnershipResponse>>
    {
        private readonly IEntityManager _entityManager;

        public CreateVehicleOwnershipCommandHandler(IEntityManager entityManager)
        {
            _entityManager = entityManager;
        }

        

        public async Task<Response<List<CreateVehicleOwnershipResponse>>> Handle(CreateVehicleOwnershipCommand request, CancellationToken cancellationToken)
        {
            // Data, Succeeded and Message are copied field by field into a new Response, so the
            // manager's own wording reaches the caller on both success and failure.
            var result = await _entityManager.CreateVehicleProofOfOwnership(request, cancellationToken);
            return new Response<List<CreateVehicleOwnershipResponse>>(result.Data, result.Succeeded, result.Message);
        }

    }
}
