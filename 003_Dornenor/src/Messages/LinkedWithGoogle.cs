/*
 * A message to the web app confirming that a Google account was linked. Its code and JWT are
 * serialized under the same "code" and "jwt" names as the LinkWithGoogle request. It keeps the
 * inherited SessionEstablished dispatch, so it is sent only once a session exists.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When a Google account was linked", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Linked with Google")]
public class LinkedWithGoogle : MessageToWebApp
{
    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    [JsonConstructor]
    private LinkedWithGoogle()
    {
    }

    /// <summary>
    /// Both values are copied into a new payload, and nothing is checked.
    /// </summary>
    public LinkedWithGoogle(string code, string jwt)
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
