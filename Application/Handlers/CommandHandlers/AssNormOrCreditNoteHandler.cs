/*
 * Passes an AssNormOrCreditNoteCommand to the entity manager's processing method and turns its
 * outcome into a Response<string> whose data is null in both branches, so callers read only the
 * success flag and message.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Commands;
using Application.Interfaces;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.CommandHandlers
{
    public class AssNormOrCreditNoteHandler : IHandlerWrapper<AssNormOrCreditNoteCommand, string>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public AssNormOrCreditNoteHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<string>> Handle(AssNormOrCreditNoteCommand request, CancellationToken cancellationToken)
        {
            var result = await _entityManager.ProcessAssNormOrCreditNote(request, cancellationToken);
            // The manager's StatusMessage reaches the caller only on failure, after the fixed
            // prefix; success returns a fixed message instead.
            if(!result.IsSuccessful)
            {
                return new Response<string>(null, false, "Transaction Unsuccessful : " + result.StatusMessage);
            }

            return new Response<string>(null, true, $"Transaction Successful.");
        }
    }
}
