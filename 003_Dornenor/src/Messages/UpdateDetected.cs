/*
 * Message sent to the web app when an update is found, carrying a payload with a single flag that
 * says whether the update is mandatory. It reports Initialized as its dispatch status, and its
 * JSON names are fixed to the lower-case "payload" and "mandatory".
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Messages
{
    [Event("When an app update was found", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Update Detected")]
    public class UpdateDetected : MessageToWebApp
    {
        [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

        
        [Log("The payload of the message.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("payload")]
        public MessagePayload Payload { get; set; }

        /// <summary>
        /// Always builds a fresh payload, so an instance made here never has a null Payload. For
        /// example, new UpdateDetected(true) serializes its payload with mandatory set to true.
        /// </summary>
        public UpdateDetected(bool mandatory)
        {
            Payload = new MessagePayload() { Mandatory = mandatory };
        }

        /// <summary>
        /// Private constructor for deserialization. Payload stays null until it is set, since the
        /// property has no initializer.
        /// </summary>
        [JsonConstructor]
        private UpdateDetected() { }

        public class MessagePayload
        {

            [Log("Whether the update is marked as mandatory.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
            [JsonPropertyName("mandatory")]
            public bool Mandatory { get; set; }
        }
    }
}
