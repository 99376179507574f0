using MediatR;

namespace Application.Wrappers
{
    /// <summary>
    /// A request whose handler replies with Response of T.
    /// </summary>
    public interface IRequestWrapper<T> : IRequest<Response<T>>
    {
    }

    public interface IHandlerWrapper<TIn, TOut> : IRequestHandler<TIn, Response<TOut>> where TIn : IRequestWrapper<TOut>
    {
    }
}
