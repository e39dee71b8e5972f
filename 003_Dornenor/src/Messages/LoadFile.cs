/*
 * A message from the web app that asks the host to load a local file. The payload holds a request
 * id and a path. LoadFileFailed carries an id of the same kind, so a failure reply names the
 * request it answers.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("A request to load a local file", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Asset] Load File")]
public class LoadFile : MessageFromWebApp
{
    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    /// <summary>
    /// Id and path are stored unchanged, so an empty or null path is passed on to whatever handles
    /// the request.
    /// </summary>
    public LoadFile(string id, string path)
    {
        this.Payload = new MessagePayload
        {
            Id = id,
            Path = path
        };
    }

    [JsonConstructor]
    private LoadFile()
    {
    }

    public class MessagePayload
    {
        [Log("The ID of the file request.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("path")]
        public string Path { get; set; }
    }
}
