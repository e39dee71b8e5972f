using System;
using System.Linq;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Loggers.Attributes;

/// <summary>
/// Applied to event classes to give their level, data classification and event type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class EventAttribute : Attribute, ITelemetryEventMetadata
{
    public string Description { get; }
    public DiagnosticLevel DiagnosticLevel { get; private set; }
    public DataClassification DataClassification { get; private set; }
    public EventType EventType { get; private set; }

    public DiagnosticLevel Level { get => DiagnosticLevel; set => DiagnosticLevel = value; }
    public DataClassification Sensitivity { get => DataClassification; set => DataClassification = value; }
    public EventType Type { get => EventType; set => EventType = value; }

    /// <summary>
    /// For the named-property form: level, sensitivity and type are set as properties.
    /// </summary>
    public EventAttribute(string formDescription)
    {
        Description = formDescription;
    }

    public EventAttribute(
        string formDescription,
        DiagnosticLevel diagnosticLevel,
        DataClassification dataClassification,
        EventType type = EventType.ApplicationLogic)
    {
        Description = formDescription;
        DiagnosticLevel = diagnosticLevel;
        DataClassification = dataClassification;
        EventType = type;
    }

    public EventAttribute(
        string formDescription,
        DiagnosticLevel diagnosticLevel,
        DataClassification[] dataClassification,
        EventType type = EventType.ApplicationLogic)
    {
        Description = formDescription;
        DiagnosticLevel = diagnosticLevel;
        // ORs all flags together, e.g. { A, B } gives A | B; First() throws on an empty array.
        DataClassification = dataClassification.Aggregate(dataClassification.First(), (acc, curr) => acc | curr);
        EventType = type;
    }
}
