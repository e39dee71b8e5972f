namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// Marks a message that the InternalDispatcher hands to its handlers.
/// </summary>
public interface IInternalDispatchable : IDispatchable
{
}
