/*
 * Request from the web app, with no data, to cancel the app update.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("A request to cancel the app update", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.UserAction)]
[JsonDiscriminator("[Infrastructure] Cancel Update")]
public class CancelUpdate : MessageFromWebApp
{
}
