namespace Dornenor.Contracts.Loggers;

/// <summary>
/// Whether an event comes from the app's own logic or from a user's action.
/// </summary>
public enum EventType
{
    ApplicationLogic,
    UserAction,
}
