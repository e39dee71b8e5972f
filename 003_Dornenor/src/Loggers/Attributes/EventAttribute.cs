/*
 * Marks an event class with telemetry metadata: a description plus diagnostic level, data
 * classification and event type, exposed through ITelemetryEventMetadata.
 */
using System;
using System.Linq;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Loggers.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public sealed class EventAttribute : Attribute, ITelemetryEventMetadata
{
    public string Description { get; }
    public DiagnosticLevel DiagnosticLevel { get; set; }
    public DataClassification DataClassification { get; set; }
    public EventType EventType { get; set; }

    /// <summary>
    /// For the named-property form: DiagnosticLevel, DataClassification and EventType are set as
    /// properties.
    /// </summary>
    public EventAttribute(string description)
    {
        Description = description;
    }

    /// <summary>
    /// The event type is ApplicationLogic when the caller leaves it out.
    /// </summary>
    public EventAttribute(
        string description,
        DiagnosticLevel diagnosticLevel,
        DataClassification dataClassification,
        EventType eventType = EventType.ApplicationLogic)
    {
        Description = description;
        DiagnosticLevel = diagnosticLevel;
        DataClassification = dataClassification;
        EventType = eventType;
    }

    public EventAttribute(
        string description,
        DiagnosticLevel diagnosticLevel,
        DataClassification[] dataClassification,
        EventType eventType = EventType.ApplicationLogic)
    {
        Description = description;
        DiagnosticLevel = diagnosticLevel;
        // ORs every given classification together, seeding with the first element so that element
        // is simply ORed twice: [A, B] gives A | A | B = A | B. An empty array makes First throw
        // InvalidOperationException.
        DataClassification = dataClassification.Aggregate(dataClassification.First(), (acc, curr) => acc | curr);
        EventType = eventType;
    }
}
