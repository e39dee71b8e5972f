/*
 * A message from the web app that asks Windows to launch a URI, optionally aimed at an app by its
 * package family name. Both public constructors fill the same payload, and the target defaults to
 * an empty string.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("A request to launch a URI in Windows", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.UserAction)]
[JsonDiscriminator("[Infrastructure] Launch Uri")]
public class LaunchUri : MessageFromWebApp
{

    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    [JsonConstructor]
    private LaunchUri()
    {
    }

    public LaunchUri(string uri, string targetApplicationPackageFamilyName = "")
    {
        Payload = new MessagePayload
        {
            Uri = uri,
            TargetApplicationPackageFamilyName = targetApplicationPackageFamilyName,
        };
    }

    /// <summary>
    /// A Uri is converted with ToString. A null Uri gives a null payload Uri and does not throw.
    /// </summary>
    public LaunchUri(Uri uri, string targetApplicationPackageFamilyName = "") : this(uri?.ToString(), targetApplicationPackageFamilyName)
    {
    }

    public class MessagePayload
    {
        [JsonPropertyName("uri")]
        public string Uri { get; set; }

        /// <summary>
        /// Of the two payload fields, only the target app carries a Log attribute.
        /// </summary>
        [Log("The app the URI should target", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("targetApp")]
        public string TargetApplicationPackageFamilyName { get; set; }
    }
}
