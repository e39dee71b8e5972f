/*
 * Request from the web app, with no data, asking to close the app.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("A request to close the app", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.UserAction)]
[JsonDiscriminator("[Infrastructure] Close Application")]
public class CloseApplication : MessageFromWebApp
{
}
