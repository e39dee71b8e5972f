/*
 * Reply to the web app when checking for an app update failed: it carries the exception's message
 * text as "reason" and keeps the exception for logging.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When checking the app update failed", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Check Update Failed")]
public class CheckUpdateFailed : MessageToWebApp, IAstray
{
    /// <summary>
    /// Fixed to Initialized and excluded from JSON.
    /// </summary>
    [Log("After which app status will the message be dispatched to the web app.", 
        type: DispatchAfterStatus.Initialized)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter
    {
        get => DispatchAfterStatus.Initialized;
    }

    [Log("The exception causing checking update to fail.")]
    [JsonIgnore]
    public Exception Exception { get; }

    [Log("The payload of the message.")]
    [JsonPropertyName("payload")]
    public MessagePayload Payload
    {
        get;
        set;
    }

    /// <summary>
    /// The exception must not be null, because its Message is read to fill Reason. Only that text
    /// goes to the web app; the exception itself stays out of JSON.
    /// </summary>
    public CheckUpdateFailed(Exception exception)
    {
        this.Exception = exception;
        this.Payload = new MessagePayload() { Reason = exception.Message };
    }

    /// <summary>
    /// Used by the deserializer; Payload is then set through its setter, and Exception stays null.
    /// </summary>
    [JsonConstructor]
    private CheckUpdateFailed() : base()
    {
    }

    public class MessagePayload
    {
        [JsonPropertyName("reason")]
        public string Reason { get; set; }
    }
}
