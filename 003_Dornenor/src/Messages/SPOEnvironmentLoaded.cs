/*
 * Empty Message subclass announcing that the SPO environment was extracted from the page. It
 * carries no data beyond its event metadata and discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When SPO Environment was extracted from SPO page.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] SPO Environment Loaded")]
    public class SPOEnvironmentLoaded : Message { }
}
