namespace Dornenor.Entities;

/// <summary>
/// The MSAL call a token was asked for with.
/// </summary>
public enum AcquireTokenApiName
{
    AcquireTokenSilent,
    AcquireTokenInteractive,
}
