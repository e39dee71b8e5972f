/*
 * Runs in-process handlers registered per message type. A dispatched message is matched against
 * every registered type it is assignable to, so a handler for a base type or interface also
 * receives derived messages. Each handler is wrapped in an InlineHandler that filters by type,
 * resolves an IScopedDispatcher from the container, sets its scope to the message and then calls
 * the user handler. All matching handlers run concurrently, and the dispatch awaits them all.
 */
using System.Collections.Concurrent;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Dispatchers.Strategies;

public class InlineDispatcher : IDispatcherStrategy
{
    private Logger Logger { get; }

    private IServiceProvider Container { get; }

    /// <summary>
    /// Holds one list per registered message type; the lists are shared and changed only under
    /// their own lock.
    /// </summary>
    private ConcurrentDictionary<Type, List<InlineHandler>> Registry { get; } = new();

    public InlineDispatcher(
        Logger logger,
        IServiceProvider container
    )
    {
        Logger = logger;
        Container = container;
    }
    public async Task Dispatch(IDispatchable message, string source)
    {
        if (message is null)
        {
            return;
        }

        var handlers = new List<InlineHandler>();
        // Example: a message of type B deriving from A collects the handlers registered under both
        // A and B.
        foreach (var type in Registry.Keys)
        {
            if (type.IsAssignableFrom(message.GetType()))
            {
                // Builds a new list instead of holding the registry's own list, so a handler that
                // removes itself while running does not change the set being iterated. The copy is
                // taken under the list's lock, as are Add and Remove.
                lock (Registry[type])
                {
                    handlers = [.. handlers, .. Registry[type]];
                }
            }
        }

        // A message with no matching type is neither logged nor queued.
        if (handlers.Count is not 0)
        {
            // If any handler throws, its Processed entry is not logged, and WhenAll rethrows after
            // the other handlers finish.
            await Task.WhenAll(handlers.Select(async (handler) =>
            {
                Logger.Log(new DispatchableContext(message, State.Processing, handler.Source, source, nameof(InlineDispatcher)));
                await handler.Handler(message).ConfigureAwait(false);
                Logger.Log(new DispatchableContext(message, State.Processed, handler.Source, source, nameof(InlineDispatcher)));
            }).ToArray()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Messages are never queued here, so there is nothing to drain.
    /// </summary>
    public Task DispatchQueuedMessages()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The Action passed to the handler unregisters it, so a handler can remove itself during its
    /// own run. The lambda captures func, so the wrapper is created first and its Handler is filled
    /// in afterwards.
    /// </summary>
    public void Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, string source) where TMessage : IDispatchable
    {
        var func = new InlineHandler(source, null);

        func.Handler = async (dispatchable) =>
        {
            if (dispatchable is not TMessage message)
            {
                return;
            }

            var scopedDispatcher = Container.GetRequiredService<IScopedDispatcher>();
            scopedDispatcher.SetScope(message);
            await handler(message, scopedDispatcher, () => Remove(typeof(TMessage), func)).ConfigureAwait(false);
        };

        Add(typeof(TMessage), func);
    }

    public Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string source) where TMessage : IDispatchable
    {
        var func = new InlineHandler(source, null);

        func.Handler = async (dispatchable) =>
        {
            if (dispatchable is not TMessage message)
            {
                return;
            }

            var scopedDispatcher = Container.GetRequiredService<IScopedDispatcher>();
            scopedDispatcher.SetScope(message);
            await handler(message, scopedDispatcher).ConfigureAwait(false);
        };

        Add(typeof(TMessage), func);

        // Returns an unregister callback instead of handing one to the handler.
        return () => Remove(typeof(TMessage), func);
    }

    /// <summary>
    /// GetOrAdd keeps one shared list per type; Add and Remove on that list lock it.
    /// </summary>
    private void Add(Type type, InlineHandler handler)
    {
        var handlers = Registry.GetOrAdd(type, new List<InlineHandler>());
        lock (handlers)
        {
            handlers.Add(handler);
        }
    }

    /// <summary>
    /// Removal looks up only the exact key, which is the key the handler was added under.
    /// </summary>
    private void Remove(Type type, InlineHandler handler)
    {
        if (!Registry.TryGetValue(type, out var handlers))
        {
            return;
        }
        lock (handlers)
        {
            handlers.Remove(handler);
        }
    }

    /// <summary>
    /// Handler is settable so that the wrapping lambda can refer to its own wrapper when it
    /// unregisters.
    /// </summary>
    private sealed class InlineHandler
    {
        public Func<IDispatchable, Task> Handler { get; set; }

        public string Source { get; }

        public InlineHandler(
            string source,
            Func<IDispatchable, Task> handler)
        {
            Source = source;
            Handler = handler;
        }
    }
}
