/*
 * Sent to the web app, with no data, when closing the app was suspended.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When closing of the app was suspended", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Close Suspended")]
public class CloseApplicationSuspended : MessageToWebApp
{
}
