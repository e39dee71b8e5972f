namespace Dornenor.Contracts.Loggers;

/// <summary>
/// How the type given to a logged field is read: as it is, or as key and value pairs.
/// </summary>
public enum LogFieldTypeFormat
{
    Raw,
    KeyValuePair,
}
