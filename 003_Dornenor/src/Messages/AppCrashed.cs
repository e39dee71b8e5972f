/*
 * Required-level event raised when the app hard-crashes. The exception is held for logging only
 * and kept out of JSON. Through IAstray it can also be recorded by AstrayHistory.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("An event when the app hard-crashed", DiagnosticLevel.Required,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] App Crashed")]
public class AppCrashed : Message, IAstray
{
    [Log("The exception causing app to hard crash.")]
    [JsonIgnore]
    public Exception Exception { get; }

    public AppCrashed(Exception exception) : base()
    {
        this.Exception = exception;
    }
}
