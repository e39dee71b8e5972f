using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Contracts.Loggers;

/// <summary>
/// One step of a dispatch, as the loggers record it.
/// </summary>
public interface IDispatchableContext
{
    IDispatchableTrace Scope { get; }

    IDispatchableTrace Reference { get; }

    Guid ReferencedMessageId { get; }

    string ReferencedMessageName { get; }

    State State { get; }

    string Destination { get; }

    string DispatchedFrom { get; }

    string DispatchedIn { get; }
}
