using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Contracts.Handlers;

/// <summary>
/// A handler as the InternalDispatcher calls it.
/// </summary>
public interface IHandler
{
    Task Handle(IInternalDispatchable message);
}

/// <summary>
/// A handler of the messages of type T; ReflectionRegistry finds handlers by this interface.
/// </summary>
public interface IHandler<T> : IHandler
    where T : IInternalDispatchable
{
    Task Handle(T message);
}
