/*
 * Forwards a CreateRevenueCommand to the entity manager and returns the manager's Response<string>
 * as it comes, so data, success flag and message are all decided by CreateRevenue.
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
    public class CreateRevenueHandler : IHandlerWrapper<CreateRevenueCommand, string>
    {
        private readonly IEntityManager _entityManager;
        private readonly IMapper _mapper;

        public CreateRevenueHandler(IEntityManager entityManager, IMapper mapper)
        {
            _mapper = mapper;
            _entityManager = entityManager;
        }


        public async Task<Response<string>> Handle(CreateRevenueCommand request, CancellationToken cancellationToken)
        {
            // No local checks or message rewriting happen here, unlike the handlers that add a
            // "Transaction Unsuccessful" prefix.
            return await _entityManager.CreateRevenue(request);

            
        }
    }
}
