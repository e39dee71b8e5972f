namespace Dornenor.Contracts.Config;

/// <summary>
/// The environment the app is built for, read from APP_ENV.
/// </summary>
public enum Environment
{
    Development,
    Staging,
    Production,
}
