using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

/// <summary>
/// Marks that a point in the code was reached at runtime. It carries nothing but its type.
/// </summary>
[Event("When a checkpoint in the code was hit in runtime", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Checkpoint")]
public sealed class Checkpoint : Message
{

}
