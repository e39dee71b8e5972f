/*
 * Data-free event raised when the app is about to close. It is a plain Message, not a
 * MessageToWebApp.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When the app is about to be closed", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Close Application Initiated")]
public class CloseApplicationInitiated : Message
{
}
