namespace Dornenor.Messages;

/// <summary>
/// Why a file could not be loaded.
/// </summary>
public enum LoadFileError
{
    Unknown,
    PathNotSupported,
    AccessDenied,
}
