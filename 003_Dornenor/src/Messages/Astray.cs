/*
 * Sealed message that wraps an exception captured for debugging. The exception is logged but never
 * serialized, and the IAstray interface lets AstrayHistory record it.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When an unintended deviation is captured for debugging purpose.", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Astray")]
public sealed class Astray : Message, IAstray
{
    [Log("The exception captured for debugging purpose.")]
    [JsonIgnore]
    public Exception Exception { get; }

    /// <summary>
    /// The exception is stored as given; nothing is checked here.
    /// </summary>
    public Astray(Exception exception)
    {
        this.Exception = exception;
    }
}
