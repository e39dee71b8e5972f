/*
 * Reply sent to the web app when acquiring a delegated token failed. It keeps the exception for
 * logging but sends only the exception's message text as "error". Through IAstray, it can also be
 * recorded by AstrayHistory, which reads its Scope and Exception.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When acquiring delegated token failed", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Acquire Delegated token failed")]
public class AcquireDelegatedTokenFailed : MessageToWebApp, IAstray
{
    [Log("After which app status will the message be dispatched to the web app.", 
        type: DispatchAfterStatus.Initialized)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter
    {
        get => DispatchAfterStatus.Initialized;
    }

    [Log("The exception causing the acquire token request to fail.")]
    [JsonIgnore]
    public Exception Exception { get; }

    [Log("The payload of the message.")]
    [JsonPropertyName("payload")]
    public MessagePayload Payload
    {
        get;
        set;
    }

    [JsonConstructor]
    private AcquireDelegatedTokenFailed() : base()
    {
    }

    /// <summary>
    /// The exception must not be null, because its Message is read to fill Error. Exception itself
    /// is never serialized; only that text reaches the web app.
    /// </summary>
    public AcquireDelegatedTokenFailed(string messageId, Exception exception) : this()
    {
        this.Exception = exception;
        this.Payload = new MessagePayload() { MessageId = messageId, Error = exception.Message };
    }

    public class MessagePayload
    {
        [Log("Identifier of the message to tell which AcquireDelegatedToken message triggered this message", Contracts.Loggers.DataTag.SystemMetadata, typeof(Guid), LogFieldTypeFormat.Raw)]
        [JsonPropertyName("id")]
        public string MessageId { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
