/*
 * Marker message with no data announcing that the main process launched; its Event attribute marks
 * it Required, unlike the Optional navigation and sign-in messages.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When the main process launched", DiagnosticLevel = DiagnosticLevel.Required, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Process Launched")]
public class ProcessLaunched : Message
{
}
