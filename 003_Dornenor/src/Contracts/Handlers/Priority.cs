namespace Dornenor.Contracts.Handlers;

/// <summary>
/// The order in which the handlers of one message run, from first to last.
/// </summary>
public enum Priority
{
    Highest,
    High,
    Normal,
    Low,
    Lowest,
}
