/*
 * Marks FRSC vehicle-ownership records as downloaded by passing the command's UpdateDetails to the
 * entity manager, after turning away a request whose list is empty. The manager's data, success
 * flag and message are copied into the returned response.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Commands;
using Application.Dtos;
using Application.Wrappers;
using AutoMapper;
using MediatR;


namespace Application.Handlers.CommandHandlers
{
    public class DownloadAllFRSCVehicleOwnershipUpdateHandler : IHandlerWrapper<DownloadAllFRSCVehicleOwnershipUpdateCommand, CollectionReportUpdateResponse>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public DownloadAllFRSCVehicleOwnershipUpdateHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<CollectionReportUpdateResponse>> Handle(DownloadAllFRSCVehicleOwnershipUpdateCommand request, CancellationToken cancellationToken)
        {
            // Count <= 0 catches an empty list; in that case the manager is never called and a
            // failure with null data and a fixed message comes back.
            if(request.UpdateDetails.Count <= 0)
            {
                return new Response<CollectionReportUpdateResponse>(null, false, "The request does not contain any valid Reference No. Kindly contact the Administrator.");
            }


            var result = await _entityManager.UpdateAllFRSCVehicleOwnershipDownloaded(request, cancellationToken);
            return new Response<CollectionReportUpdateResponse>(result.Data, result.Succeeded, result.Message);
        }
    }
}
