/*
 * Event with no data, marking that the app window was shown.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When app window was showed.", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] App Window Showed")]
public class AppWindowShowed : Message
{
}
