using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Services;
using Microsoft.Identity.Client;

namespace Dornenor.Messages;

[Event("When acquiring delegated token is canceled", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Acquire Delegated token canceled")]
public class AcquireDelegatedTokenCanceled : MessageToWebApp
{
    /// <summary>
    /// Fixed to Initialized and kept out of JSON.
    /// </summary>
    [Log("After which app status will the message be dispatched to the web app.",
        type: DispatchAfterStatus.Initialized)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter
    {
        get => DispatchAfterStatus.Initialized;
    }

    [Log("The payload of the message.")]
    [JsonPropertyName("payload")]
    public MessagePayload Payload
    {
        get;
        set;
    }

    [Log("The exception causing the token request to cancel.")]
    [JsonIgnore]
    public MicrosoftAuthCanceledException Exception { get; }

    /// <summary>
    /// True only when Exception is set and its inner exception is an MsalException whose
    /// IsRetryable is true. A null Exception, an inner exception of any other type, or no inner
    /// exception all give false.
    /// </summary>
    [JsonPropertyName("retryable")]
    [Log("Whether the canceled token request is retriable")]
    private bool Retryable
    {
        get
        {

            if (Exception != null)
            {
                if (Exception.InnerException is MsalException msalException)
                {
                    return msalException.IsRetryable;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The deserializer fills only Payload, so Exception stays null here and Retryable reads false.
    /// </summary>
    [JsonConstructor]
    private AcquireDelegatedTokenCanceled() : base()
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor first, then sets the payload id and the exception,
    /// which has no setter and can be assigned only in a constructor.
    /// </summary>
    public AcquireDelegatedTokenCanceled(string messageId, MicrosoftAuthCanceledException exception) : this()
    {
        this.Payload = new MessagePayload() { MessageId = messageId };
        this.Exception = exception;
    }

    public class MessagePayload
    {
        [Log("Identifier of the message to tell which AcquireDelegatedToken message triggered this message", Contracts.Loggers.DataTag.SystemMetadata, typeof(Guid), LogFieldTypeFormat.Raw)]
        [JsonPropertyName("id")]
        public string MessageId { get; set; }
    }
}
