/*
 * Marker message with no data, raised when launching finds a process already running; it carries
 * nothing about that process, only the event itself.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("Event emitted when an existing process is found during app launching", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Residue Process Detected")]
public class ResidueProcessDetected : Message
{
}
