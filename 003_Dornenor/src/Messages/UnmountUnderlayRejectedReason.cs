namespace Dornenor.Messages;

/// <summary>
/// Why an underlay was not unmounted.
/// </summary>
public enum UnmountUnderlayRejectedReason
{
    AlreadyUnmounted,
}
