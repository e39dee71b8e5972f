namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// The web app status a message waits for before it is sent.
/// </summary>
public enum DispatchAfterStatus
{
    Initialized,
    SessionEstablished,
}
