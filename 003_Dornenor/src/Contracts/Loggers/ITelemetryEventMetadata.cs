namespace Dornenor.Contracts.Loggers;

/// <summary>
/// What the loggers need to know about an event besides its fields.
/// </summary>
public interface ITelemetryEventMetadata
{
    DiagnosticLevel DiagnosticLevel { get; }

    DataClassification DataClassification { get; }

    EventType EventType { get; }
}
