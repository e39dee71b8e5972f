/*
 * Empty request message asking for the current page to be unmounted. It holds no data beyond its
 * event metadata and discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("A request to unmount the current page", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Unmount Page")]
    public class UnmountPage : Message { }
}
