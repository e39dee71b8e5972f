/*
 * Wraps a shared Dispatcher and ties each dispatch to one scope message, so the Dispatcher learns
 * which message caused a follow-up dispatch. A caller, such as InlineDispatcher before it invokes
 * a handler, must first call SetScope with a non-null message. Until then every dispatch and
 * registration throws InvalidOperationException. Once a scope is set, calls are forwarded to the
 * Dispatcher along with the caller information.
 */
using System.Runtime.CompilerServices;
using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Dispatchers;

public class ScopedDispatcher : IScopedDispatcher
{
    private Dispatcher Dispatcher { get; }

    /// <summary>
    /// Null until SetScope receives a non-null message; after that it can be replaced but never
    /// cleared.
    /// </summary>
    public IDispatchable? Scope { get; private set; }

    public ScopedDispatcher(
        Dispatcher dispatcher)
    {
        Dispatcher = dispatcher;
    }

    /// <summary>
    /// The caller attributes are filled in by the compiler at the call site, so they record who
    /// dispatched, not this wrapper.
    /// </summary>
    public async Task Dispatch(IDispatchable message, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0)
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        await Dispatcher.Dispatch(message, Scope, memberName, fileName, lineNumber).ConfigureAwait(false);
    }
    public async Task DispatchQueuedMessages()
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        await Dispatcher.DispatchQueuedMessages().ConfigureAwait(false);
    }
    /// <summary>
    /// Returns this wrapper rather than the Dispatcher's result, so registrations can be chained.
    /// </summary>
    public ScopedDispatcher Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        Dispatcher.Register(handler, memberName, fileName, lineNumber);
        return this;
    }
    /// <summary>
    /// Unlike the chaining overloads, this one passes a source name and returns the Action that
    /// Dispatcher.Register gives back.
    /// </summary>
    public Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string? source = null, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        return Dispatcher.Register(handler, source, memberName, fileName, lineNumber);
    }
    public ScopedDispatcher Register<TMessage>(Action<TMessage, IScopedDispatcher, Action> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        Dispatcher.Register(handler, memberName, fileName, lineNumber);
        return this;
    }
    public Action Register<TMessage>(Action<TMessage, IScopedDispatcher> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable
    {
        if (Scope is null)
        {
            throw new InvalidOperationException($"{nameof(ScopedDispatcher)} is not initiated.");
        }

        return Dispatcher.Register(handler, memberName, fileName, lineNumber);
    }

    public void SetScope(IDispatchable scope)
    {
        // A null scope is ignored, which keeps any earlier scope and leaves an unset wrapper still
        // unusable.
        if (scope is null)
        {
            return;
        }

        Scope = scope;
    }
}
