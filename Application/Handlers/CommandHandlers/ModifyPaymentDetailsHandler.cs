/*
 * Modifies payment details by forwarding a ModifyPaymentDetailsCommand to the entity manager and
 * returning a Response<string> built from the manager's data, success flag and message, with no
 * checks or message changes of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Commands;
using Application.Wrappers;
using AutoMapper;
using MediatR;

namespace Application.Handlers.CommandHandlers
{
    public class ModifyPaymentDetailsHandler : IHandlerWrapper<ModifyPaymentDetailsCommand, string>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public ModifyPaymentDetailsHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }

        

        public async Task<Response<string>> Handle(ModifyPaymentDetailsCommand request, CancellationToken cancellationToken)
        {
            // The token is passed on so the manager's asynchronous work can observe cancellation.
            var result = await _entityManager.ModifyPaymentDetailsAsync(request, cancellationToken);
            return new Response<string>(result.Data, result.Succeeded, result.Message);
        }
    }
}
