/*
 * A message from the web app that asks to link a Google account. It carries a code and a JWT in a
 * payload serialized as "code" and "jwt". The public constructor fills both fields, and the
 * private one is used when deserializing.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("A request to link to a Google account", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Link with Google")]
public class LinkWithGoogle : MessageFromWebApp
{
    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    [JsonConstructor]
    private LinkWithGoogle()
    {
    }

    /// <summary>
    /// Both arguments are stored as given, with no checks, so null values pass through.
    /// </summary>
    public LinkWithGoogle(string code, string jwt)
    {
        Payload = new MessagePayload
        {
            Code = code,
            JWT = jwt
        };
    }

    public class MessagePayload
    {
        [JsonPropertyName("code")]
        public string Code { get; set; }
        [JsonPropertyName("jwt")]
        public string JWT { get; set; }
    }
}
