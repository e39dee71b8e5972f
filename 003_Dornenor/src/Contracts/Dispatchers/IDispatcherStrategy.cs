namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// One way of delivering messages: inline handlers, internal handlers or the web app.
/// </summary>
public interface IDispatcherStrategy
{
    Task Dispatch(IDispatchable message, string source);

    Task DispatchQueuedMessages();

    void Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, string source) where TMessage : IDispatchable;

    Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string source) where TMessage : IDispatchable;
}
