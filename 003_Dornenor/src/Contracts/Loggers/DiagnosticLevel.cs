namespace Dornenor.Contracts.Loggers;

/// <summary>
/// The diagnostic data level an event belongs to.
/// </summary>
public enum DiagnosticLevel
{
    Unknown,
    Required,
    Optional,
}
