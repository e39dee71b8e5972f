/*
 * Marker message with no data, raised when a feature flag refresh is triggered; its type name and
 * JSON discriminator are all that tell it apart.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When feature flags refresh is triggered", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Refresh Feature Flags Triggered")]
public class RefreshFeatureFlagsTriggered : Message
{
}
