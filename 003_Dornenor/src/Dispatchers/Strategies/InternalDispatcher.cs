/*
 * Dispatches internal messages to handler classes that are found by reflection and resolved from
 * the service container. Handler types are gathered for the message's own type, each base class
 * and each interface, and are grouped by their Priority property. The groups run one after
 * another: handlers in one group run concurrently, and the next group starts only after the
 * previous one finishes. Messages that do not implement IInternalDispatchable are ignored, and
 * registration calls do nothing.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Foundation;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Dispatchers.Strategies;

public class InternalDispatcher : IDispatcherStrategy
{
    private Logger Logger { get; }

    private IServiceProvider Container { get; }

    public InternalDispatcher(
        Logger logger,
        IServiceProvider container
    )
    {
        Logger = logger;
        Container = container;
    }
    public Task DispatchQueuedMessages()
    {
        return Task.CompletedTask;
    }
    public async Task Dispatch(IDispatchable message, string source)
    {
        if (message is not IInternalDispatchable dispatchable)
        {
            return;
        }

        var types = FindHandlerTypes(dispatchable.GetType());
        if (!types.Any())
        {
            return;
        }

        // The SortedDictionary orders the groups by Priority's underlying values, which sets the
        // run order. Only these five priorities have lists, because acc[priority] looks a list up
        // rather than adding one.
        var handlers = types.Aggregate(new SortedDictionary<Priority, List<(Type, IHandler)>>
        {
            { Priority.Highest, [] },
            { Priority.High, [] },
            { Priority.Normal, [] },
            { Priority.Low, [] },
            { Priority.Lowest, [] }
        }, (acc, t) =>
        {
            var handler = Container.GetRequiredService(t) as IHandler;
            // The priority is read by reflection from a property named Priority on the resolved
            // instance.
            var priority = (Priority)t.GetProperty(nameof(Priority))!.GetValue(handler)!;
            acc[priority].Add((t, handler!));
            return acc;
        });

        // An empty group gives WhenAll no tasks, so it completes at once.
        foreach (var handler in handlers.Values)
        {
            await Task.WhenAll(handler.Select(async (h) =>
            {
                Logger.Log(new DispatchableContext(dispatchable, State.Processing, h.Item1.FullName, source, nameof(InternalDispatcher)));
                await h.Item2.Handle(dispatchable).ConfigureAwait(false);
                Logger.Log(new DispatchableContext(dispatchable, State.Processed, h.Item1.FullName, source, nameof(InternalDispatcher)));
            })).ConfigureAwait(false);
        }
    }

    public void Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, string source) where TMessage : IDispatchable
    {
        // no op
    }
    public Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string source) where TMessage : IDispatchable
    {
        // no op
        return () => { };
    }

    private static IEnumerable<Type> FindHandlerTypes(Type? dispatchableType)
    {
        if (dispatchableType is null)
        {
            return [];
        }

        // Example: for a class C that derives from B and implements I, the lookup order is C, B,
        // Object, then I.
        var types = new List<Type>() { dispatchableType }.Concat(GetParentTypes(dispatchableType));

        // A handler type listed under more than one of these types appears once per listing.
        var handlerTypes = types.Aggregate(Array.Empty<Type>() as IEnumerable<Type>, (acc, t) =>
        {
            if (ReflectionRegistry.AllHandlerTypes.TryGetValue(t, out var item))
            {
                acc = acc.Concat(item);
            }
            return acc;
        });
        return handlerTypes;
    }

    private static IEnumerable<Type> GetParentTypes(Type? dispatchableType)
    {
        if (dispatchableType is null)
        {
            yield break;
        }

        var parentType = dispatchableType.BaseType;
        while (parentType is not null)
        {
            yield return parentType;
            parentType = parentType.BaseType;
        }

        foreach (var parentInterface in dispatchableType.GetInterfaces())
        {
            yield return parentInterface;
        }
    }
}
