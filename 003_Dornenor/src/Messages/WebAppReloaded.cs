/*
 * Empty message recording that the web app was reloaded. It shares the event description of the
 * reload trigger message but has its own discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the web app was reloaded", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Web App Reloaded")]
    public class WebAppReloaded : Message { }
}
