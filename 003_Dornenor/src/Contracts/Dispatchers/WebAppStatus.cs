namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// The status of the web app, in the order it moves through; the dispatcher compares the values.
/// </summary>
public enum WebAppStatus
{
    Uninitialized = 0,
    NotInitialized = Uninitialized,
    Initialized,
    SessionEstablished,
}
