/*
 * Message sent to the web app when no app update was found. It carries no payload and fixes its
 * dispatch status at Initialized.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Dispatchers;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When an app update was not found", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Update Not Found")]
    public class UpdateNotFound : MessageToWebApp
    {
        /// <summary>
        /// Holds the same value for every instance. JsonIgnore keeps it out of the serialized
        /// message while the Log attribute still records it.
        /// </summary>
        [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;
    }
}
