namespace Dornenor.Contracts.Dispatchers;

/// <summary>
/// The step of a dispatch that a log entry records.
/// </summary>
public enum State
{
    NotApplicable,
    Dispatching,
    Dispatched,
    Queuing,
    Queued,
    Sending,
    Sent,
    Flushed,
    Processing,
    Processed,
}
