/*
 * Base class for typed message handlers. It holds the scoped dispatcher and logger. Untyped
 * messages are routed to the subclass's typed `Handle` only when they match `T`, and the
 * dispatcher's scope is set to that message first, so whatever the handler dispatches is tied to
 * it.
 */
using System;
using System.Threading.Tasks;
using Dornenor.Loggers;
using Dornenor.Contracts.Handlers;
using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Handlers;

public abstract class Handler<T> : IHandler<T>
    where T : IInternalDispatchable
{
    public void Init(IDispatchable scope)
    {
        Dispatcher.SetScope(scope);
    }
    public async Task Handle(IInternalDispatchable message)
    {
        // Messages of any other type are silently ignored.
        if (message is T specific)
        {
            Dispatcher.SetScope(specific);
            await Handle(specific).ConfigureAwait(false);
        }
    }
    public abstract Task Handle(T message);
    public virtual Priority Priority { get; } = Priority.Normal;
    protected IScopedDispatcher Dispatcher { get; }
    protected Logger Logger { get; }
    protected Handler(
        IScopedDispatcher dispatcher,
        Logger logger
    )
    {
        Dispatcher = dispatcher;
        Logger = logger;
    }
}
