/*
 * Pushes one road-worthiness record to VIS, chosen by the command's TransactionRefNo, through the
 * entity manager. A blank reference is refused before any call, and the outcome becomes a
 * Response<VISResponse> whose data is null in every branch, so only the flag and message tell the
 * caller what happened.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Commands;
using Application.Models.RoadTaxesRequests;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.CommandHandlers
{
    public class NotifyVISHandler : IHandlerWrapper<NotifyVISCommand, VISResponse>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public NotifyVISHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<VISResponse>> Handle(NotifyVISCommand request, CancellationToken cancellationToken)
        {
            // Trim makes a reference made only of spaces count as blank, e.g. "   " becomes "" and
            // is refused.
            if (string.IsNullOrEmpty(request.TransactionRefNo.Trim()))
            {
                return new Response<VISResponse>(null, false, "The request does not contain any valid Transaction Ref. No. Kindly contact the Administrator.");
            }
            var result = await _entityManager.PushSingleAutoRegRoadWorthinessToVIS(request.TransactionRefNo, cancellationToken);
            if (!result.IsSuccessful)
            {
                // The manager's StatusMessage follows "Reason: " so the caller sees why the push
                // failed.
                return new Response<VISResponse>(null, false, "Transaction Unsuccessful. Reason: " + result.StatusMessage);
            }

            return new Response<VISResponse>(null, true, $"Transaction Successful.");
        }
    }
}
