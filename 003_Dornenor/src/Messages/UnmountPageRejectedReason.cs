namespace Dornenor.Messages;

/// <summary>
/// Why a page was not unmounted.
/// </summary>
public enum UnmountPageRejectedReason
{
    AlreadyUnmounted,
}
