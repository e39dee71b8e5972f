/*
 * Message sent to the web app when a URI was launched in Windows. It carries no data beyond its
 * fixed Initialized dispatch status, which stays out of the JSON.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    [Event("When the URI launched in Windows", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Uri Launched")]
    public class UriLaunched : MessageToWebApp
    {
        [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

        /// <summary>
        /// A public parameterless constructor serves both deserialization and direct creation,
        /// since the message has no fields to set.
        /// </summary>
        [JsonConstructor]
        public UriLaunched() { }
    }
}
