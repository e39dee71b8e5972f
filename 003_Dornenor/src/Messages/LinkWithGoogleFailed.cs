/*
 * A message to the web app reporting that linking a Google account failed, with the error text
 * serialized as "error". It does not override DispatchAfter, so unlike the other failure messages
 * here it waits for SessionEstablished. The public constructor sets only the payload.
 */
using System;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When linking to a Google account failed", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Link with Google Failed")]
public class LinkWithGoogleFailed : MessageToWebApp, IAstray
{
    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; private set; }

    [JsonIgnore]
    public Exception Exception { get; private set; }

    [JsonConstructor]
    private LinkWithGoogleFailed()
    {
    }

    /// <summary>
    /// The error string is stored unchanged. A null error serializes as a null "error".
    /// </summary>
    public LinkWithGoogleFailed(string error)
    {
        Payload = new MessagePayload
        {
            Error = error
        };
    }

    public class MessagePayload
    {
        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
