namespace Dornenor.Contracts.Loggers;

/// <summary>
/// What a telemetry event is about.
/// </summary>
[Flags]
public enum DataClassification
{
    NotSet = 0,
    ProductServiceUsage = 1,
    ProductServicePerformance = 2,
}
