/*
 * A message to the web app reporting that a URI launch failed. The LaunchUriException is kept in
 * Exception for logging only, and only the name of its Error value goes into the JSON payload.
 * DispatchAfter is Initialized rather than the inherited default.
 */
using System;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When launching the URI in Windows failed", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Launch Uri Failed")]
public class LaunchUriFailed : MessageToWebApp, IAstray
{
    [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    [Log("The exception that caused the launch to fail.", DataTag.SystemMetadata, typeof(LaunchUriException), LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }

    /// <summary>
    /// This constructor is used for deserialization and leaves Exception null.
    /// </summary>
    [JsonConstructor]
    private LaunchUriFailed()
    {
    }

    public LaunchUriFailed(LaunchUriException ex)
    {
        Exception = ex;
        // Error is sent as the enum name. An exception built from a message-only constructor
        // reports the default LaunchUriError value's name.
        Payload = new MessagePayload()
        {
            Error = ex.Error.ToString()
        };
    }

    public class MessagePayload
    {
        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
