namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// Marks a message that the WebAppDispatcher sends to the web app once its status allows.
/// </summary>
public interface IWebAppDispatchable : IDispatchable
{
    DispatchAfterStatus DispatchAfter { get; }
}
