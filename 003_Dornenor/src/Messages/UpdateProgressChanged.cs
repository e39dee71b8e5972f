/*
 * Message sent to the web app while the app update downloads or installs, carrying the Store
 * update state as text and a numeric progress value. Its dispatch status is fixed at Initialized,
 * and its JSON uses lower-case names.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Dispatchers;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Loggers;
using Windows.Services.Store;

namespace Dornenor.Messages
{
    [Event("When the progress of downloading or updating the app changed", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Update Progress Changed")]
    public class UpdateProgressChanged : MessageToWebApp
    {
        [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

        
        [Log("The payload of the message.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("payload")]
        public MessagePayload Payload { get; set; }
        public UpdateProgressChanged(StorePackageUpdateState status, double progress)
        {
            // The state is stored by name, so StorePackageUpdateState.Downloading becomes
            // "Downloading". Progress is copied unchanged, and no range is checked.
            Payload = new MessagePayload() { Status = status.ToString(), Progress = progress };
        }

        /// <summary>
        /// Leaves Payload null, because only the public constructor creates one.
        /// </summary>
        [JsonConstructor]
        private UpdateProgressChanged() { }

        public class MessagePayload
        {
            [Log("The update status.", DataTag.SystemMetadata, typeof(StorePackageUpdateState), LogFieldTypeFormat.Raw)]
            [JsonPropertyName("status")]
            public string Status { get; set; }

            /// <summary>
            /// Serialized as a JSON number under "progress"; the caller sets its scale.
            /// </summary>
            [Log("The update progress.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
            [JsonPropertyName("progress")]
            public double Progress { get; set; }
        }
    }
}
