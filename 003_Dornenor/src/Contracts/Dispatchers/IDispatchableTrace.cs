namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// The name and id of a dispatchable, kept in place of the dispatchable itself.
/// </summary>
public interface IDispatchableTrace
{
    string Name { get; }

    Guid Id { get; }
}
