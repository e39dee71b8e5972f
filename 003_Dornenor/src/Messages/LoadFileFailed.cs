/*
 * A message to the web app reporting that a file load failed. It pairs the request id with the
 * exception's message in the payload. The exception itself is kept only for logging and is
 * excluded from JSON. It inherits the SessionEstablished dispatch default.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When loading a local file failed", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Asset] Load File Failed")]
public class LoadFileFailed : MessageToWebApp, IAstray
{
    [Log("The exception causing loading file to fail.", DataTag.SystemMetadata, typeof(LoadFileException), LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }

    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; private set; }

    public LoadFileFailed(string id, LoadFileException exception)
    {
        Exception = exception;
        // For LoadFileError.AccessDenied the error is "ACCESS_DENIED". A wrapped exception gives
        // the inner exception's own message instead.
        this.Payload = new MessagePayload
        {
            Id = id,
            Error = exception.Message
        };
    }

    /// <summary>
    /// This constructor is used for deserialization, and Exception stays null.
    /// </summary>
    [JsonConstructor]
    private LoadFileFailed()
    {
    }

    public class MessagePayload
    {
        [Log("The ID of the file request.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
