namespace Dornenor.ViewModels.States;

/// <summary>
/// Counts the failed update attempts of one app-update page, which hands it to every step.
/// </summary>
public class AppUpdateRetryState
{
    /// <summary>
    /// How many times a failed update may be tried again.
    /// </summary>
    public const int MaxRetries = 3;

    public int RetryCount { get; private set; }

    public bool IsUpdateRetryExhausted => RetryCount >= MaxRetries;

    public void Retry() => RetryCount++;
}
