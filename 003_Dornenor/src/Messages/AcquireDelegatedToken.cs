/*
 * Carries a request from the web app for a delegated token: the JSON discriminator selects this
 * type, and the payload holds a message id, the requested scopes and extra parameters. The
 * canceled and failed replies take a message id in their constructors and send it back under the
 * same "id" key, so the web app can match each reply to its request.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("A request to acquire delegated token", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Acquire Delegated token")]
public class AcquireDelegatedToken : MessageFromWebApp
{
    [Log("The payload of the message.")]
    [JsonPropertyName("payload")]
    public MessagePayload Payload
    {
        get;
        set;
    }

    /// <summary>
    /// Parameterless constructor for the JSON deserializer, which then fills Payload through its
    /// public setter.
    /// </summary>
    [JsonConstructor]
    private AcquireDelegatedToken() : base()
    {
    }

    /// <summary>
    /// The dictionary is assigned, not copied, so later changes the caller makes to it show through
    /// ExtraParameters.
    /// </summary>
    public AcquireDelegatedToken(string messageId, IEnumerable<string> scopes, Dictionary<string, string> extraParameters)
    {
        this.Payload = new MessagePayload() { MessageId = messageId, Scopes = scopes, ExtraParameters = extraParameters };
    }

    public class MessagePayload
    {
        [Log("Identifier of the message forwarded to the response messages to tell if they are from the same initiator.", Contracts.Loggers.DataTag.SystemMetadata, typeof(Guid), LogFieldTypeFormat.Raw)]
        [JsonPropertyName("id")]
        public string MessageId { get; set; }

        [JsonPropertyName("scopes")]
        public IEnumerable<string> Scopes { get; set; }

        [JsonPropertyName("parameters")]
        public IReadOnlyDictionary<string, string> ExtraParameters { get; set; }
    }
}
