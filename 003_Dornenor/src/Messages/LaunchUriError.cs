namespace Dornenor.Messages;

/// <summary>
/// Why a URI could not be launched.
/// </summary>
public enum LaunchUriError
{
    Unknown,
    InvalidUri,
    UriNotAllowed,
    PackageFamilyNameRequired,
    PackageUnavailable,
}
