/*
 * Marker message with no data, raised when the main process is about to end; like the launch
 * message it is logged at the Required diagnostic level.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When the main process is about to be terminated", DiagnosticLevel = DiagnosticLevel.Required, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Process Terminated")]
public class ProcessTerminated : Message
{
}
