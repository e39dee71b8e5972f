namespace Dornenor.Contracts.Loggers;

/// <summary>
/// How the app was launched, as told to the web app and the logs.
/// </summary>
public interface ILaunchInfo
{
    string Method { get; }

    string? Referrer { get; }

    string? CorrelationId { get; }
}
