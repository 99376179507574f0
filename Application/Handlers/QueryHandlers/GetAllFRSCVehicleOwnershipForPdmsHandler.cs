/*
 * Fetches the FRSCVehicleOwnershipDto for a GetAllFRSCVehicleOwnershipForPdmsQuery through the
 * entity manager and wraps it in a Response. The failure branch keeps whatever Data the manager
 * returned instead of replacing it with null. A caller can therefore receive a non-null object
 * together with a false flag and the "Transaction Unsuccessful : " message. The mapper is stored
 * but unused.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Application.Interfaces;
using Application.Queries;
using Application.Wrappers;
using AutoMapper;

namespace Application.Handlers.QueryHandlers
{
    public class GetAllFRSCVehicleOwnershipForPdmsHandler : IHandlerWrapper<GetAllFRSCVehicleOwnershipForPdmsQuery, FRSCVehicleOwnershipDto>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public GetAllFRSCVehicleOwnershipForPdmsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        public async Task<Response<FRSCVehicleOwnershipDto>> Handle(GetAllFRSCVehicleOwnershipForPdmsQuery request, CancellationToken cancellationToken)
        {
            var query = await _entityManager.GetAllFRSCVehicleOwnershipForPdmsAsync(request, cancellationToken);
            if (!query.Succeeded)
            {
                return new Response<FRSCVehicleOwnershipDto>(query.Data, false, "Transaction Unsuccessful : " + query.Message);
            }
            return new Response<FRSCVehicleOwnershipDto>(query.Data, true, "Transaction Successful.");
        }
    }
}
