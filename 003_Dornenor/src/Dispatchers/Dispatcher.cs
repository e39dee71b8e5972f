/*
 * Fans messages and handler registrations out to a set of dispatcher strategies and logs each
 * dispatch with a source string built from the caller's member, file and line. Initialize must
 * supply the strategies before any other member is used, because Dispatch, DispatchQueuedMessages
 * and every Register overload enumerate them. A dispatch sets the message's scope, logs a
 * Dispatching entry, awaits every strategy concurrently, then logs Dispatched. Register overloads
 * either return the dispatcher for chaining or return one action that unsubscribes from all
 * strategies at once.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dornenor.Dispatchers;

public class Dispatcher
{
    /// <summary>
    /// Null until Initialize runs; every strategy receives every dispatched message and every
    /// registration.
    /// </summary>
    protected IEnumerable<IDispatcherStrategy> Strategies { get; set; }

    private Logger Logger { get; }
    
    public Dispatcher(Logger logger)
    {
        Logger = logger;
    }

    public void Initialize(IEnumerable<IDispatcherStrategy> strategies)
    {
        this.Strategies = strategies;
    }

    /// <summary>
    /// Dispatches a message that starts its own trace, outside any handled message.
    /// </summary>
    public Task Dispatch(IDispatchable message, [CallerMemberName] string memberName = "",
        [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0)
        => Dispatch(message, null, memberName, fileName, lineNumber);

    /// <summary>
    /// A null message returns silently and nothing is logged. The scope is set before logging so
    /// the Dispatching entry and every strategy see it.
    /// </summary>
    public async Task Dispatch(IDispatchable message, IDispatchable scope, [CallerMemberName] string memberName = "",
        [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0)
    {
        if (message is null)
        {
            return;
        }

        message.SetScope(scope);
        var source = ToSource(memberName, fileName, lineNumber);

        await Dispatch(message, source).ConfigureAwait(false);
    }

    private async Task Dispatch(IDispatchable message, string source)
    {
        Logger.Log(message, new DispatchableContext(message, State.Dispatching, source: source));
        // The strategies run concurrently. If any of them faults, the awaited WhenAll rethrows and
        // the Dispatched entry below is never written.
        await Task.WhenAll(Strategies.Select(async strategy => await strategy.Dispatch(message, source)
            .ConfigureAwait(false))).ConfigureAwait(false);
        Logger.Log(new DispatchableContext(message, State.Dispatched, source: source));
    }

    public async Task DispatchQueuedMessages()
    {
        // Uses the same concurrent fan-out as Dispatch, without logging.
        await Task.WhenAll(Strategies.Select(async strategy => await strategy.DispatchQueuedMessages()
            .ConfigureAwait(false))).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the dispatcher for chaining. Whatever each strategy's Register returns is discarded,
    /// so these registrations cannot be undone through this method.
    /// </summary>
    public Dispatcher Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        foreach (var strategy in Strategies)
        {
            strategy.Register(handler, ToSource(memberName, fileName, lineNumber));
        }

        return this;
    }

    public Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string? source = null, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        // ToArray makes each strategy's Register run now and exactly once; a lazy Select would
        // register only when the returned action was enumerated. An explicit source takes
        // precedence over the caller information.
        var unsubscribes = Strategies.Select(strategy => strategy.Register(handler, source ?? ToSource(memberName, fileName, lineNumber))).ToArray();

        return () =>
        {
            foreach (var unsubscribe in unsubscribes)
            {
                unsubscribe();
            }
        };
    }

    public Dispatcher Register<TMessage>(Action<TMessage, IScopedDispatcher, Action> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        // Passes the caller information on explicitly, so the recorded source is the original
        // caller and not this wrapper. The wrapper returns a completed task, so any work the
        // handler leaves running is not awaited.
        return Register<TMessage>((message, dispatcher, done) =>
        {
            handler(message, dispatcher, done);
            return Task.CompletedTask;
        }, memberName, fileName, lineNumber);
    }
    
    public Action Register<TMessage>(Action<TMessage, IScopedDispatcher> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        // The source is built here and passed as the explicit source argument, so the inner
        // overload's own caller defaults are not used.
        return Register<TMessage>((message, dispatcher) =>
        {
            handler(message, dispatcher);
            return Task.CompletedTask;
        }, ToSource(memberName, fileName, lineNumber));
    }

    private static string ToSource(string memberName, string fileName, int lineNumber)
    {
        return $"{Path.GetFileNameWithoutExtension(fileName)}({lineNumber}):{memberName}";
    }
}
