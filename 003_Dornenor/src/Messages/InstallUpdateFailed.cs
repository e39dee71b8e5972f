/*
 * A message to the web app reporting that an update download or install failed. It is built from
 * an InstallUpdateException, which it keeps in Exception for logging only, since that property is
 * excluded from JSON. The exception's message is sent to the web app as the payload reason.
 * DispatchAfter is overridden to Initialized, so it is sent earlier than the SessionEstablished
 * default.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When downloading or installing the app update failed", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Install Update Failed")]
public class InstallUpdateFailed : MessageToWebApp, IAstray
{
    [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

    [Log("The exception causing installing update to fail.", DataTag.SystemMetadata, typeof(InstallUpdateException), LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }

    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    public InstallUpdateFailed(InstallUpdateException exception)
    {
        Exception = exception;
        // When the exception came from a public constructor, its Message is the state name, so a
        // failure with OtherError gives the reason "OtherError".
        Payload = new MessagePayload()
        {
            Reason = exception.Message
        };
    }

    /// <summary>
    /// This constructor is used for deserialization and leaves Exception null.
    /// </summary>
    [JsonConstructor]
    private InstallUpdateFailed()
    {
    }

    public class MessagePayload
    {
        [JsonPropertyName("reason")]
        public string Reason { get; set; }
    }
}
