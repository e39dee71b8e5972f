/*
 * Declares the dispatcher surface handed to handlers and view models: a settable scope that ties
 * dispatched messages to the message being handled, dispatch and flush calls, and registration
 * overloads for asynchronous or synchronous handlers.
 */
using System.Runtime.CompilerServices;

namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// The Dispatcher as handlers and view models see it: every dispatch carries the scope set here.
/// </summary>
public interface IScopedDispatcher
{
    IDispatchable Scope { get; }

    void SetScope(IDispatchable scope);

    /// <summary>
    /// The caller-info attributes fill in member, file and line at the call site, so callers pass
    /// only the message.
    /// </summary>
    Task Dispatch(IDispatchable message, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0);

    Task DispatchQueuedMessages();

    /// <summary>
    /// The overloads whose handler takes an extra Action return a ScopedDispatcher, while those
    /// without it return an Action.
    /// </summary>
    Dornenor.Dispatchers.ScopedDispatcher Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable;

    /// <summary>
    /// Here source comes before the caller-info parameters, so a positional string argument binds
    /// to source, not to memberName.
    /// </summary>
    Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string? source = null, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable;

    Dornenor.Dispatchers.ScopedDispatcher Register<TMessage>(Action<TMessage, IScopedDispatcher, Action> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable;

    Action Register<TMessage>(Action<TMessage, IScopedDispatcher> handler, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0) where TMessage : IDispatchable;
}
