/*
 * Marks payments as downloaded: a DownloadAllPaymentsUpdateCommand with at least one entry in
 * collectionReportUpdateDetails goes to the entity manager, and its data, success flag and message
 * are copied into a Response of CollectionReportUpdateResponse.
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
    public class DownloadAllPaymentsUpdateHandler : IHandlerWrapper<DownloadAllPaymentsUpdateCommand, CollectionReportUpdateResponse>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public DownloadAllPaymentsUpdateHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<CollectionReportUpdateResponse>> Handle(DownloadAllPaymentsUpdateCommand request, CancellationToken cancellationToken)
        {
            // With zero entries the update call is skipped and the caller gets a failure with null
            // data and a fixed message asking them to contact the administrator.
            if (request.collectionReportUpdateDetails.Count <= 0)
            {
                return new Response<CollectionReportUpdateResponse>(null, false, "The request does not contain any valid Payment Ref. No. Kindly contact the Administrator.");
            }
            var result = await _entityManager.UpdateAllPaymentsDownloaded(request, cancellationToken);
            return new Response<CollectionReportUpdateResponse>(result.Data, result.Succeeded, result.Message);
        }
    }
}
