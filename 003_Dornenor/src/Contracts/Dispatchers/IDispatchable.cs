namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// Anything the Dispatcher can carry: it has an id and the trace of the message it was dispatched
/// within.
/// </summary>
public interface IDispatchable
{
    Guid Id { get; }

    IDispatchableTrace Scope { get; }

    void SetScope(IDispatchable scope);
}
