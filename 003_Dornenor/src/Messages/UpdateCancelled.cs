/*
 * Message sent to the web app saying the app update was cancelled. It carries no payload, and its
 * dispatch status is fixed at Initialized for every instance.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the app update was cancelled", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Update Cancelled")]
    public class UpdateCancelled : MessageToWebApp
    {
        /// <summary>
        /// Expression-bodied, so every instance reports Initialized. JsonIgnore keeps this dispatch
        /// setting out of the JSON sent to the web app.
        /// </summary>
        [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;
    }
}
