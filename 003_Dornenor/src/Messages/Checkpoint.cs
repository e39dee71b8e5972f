using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

/// <summary>
/// Marks that a point in the code was reached at runtime, with the text that names it.
/// </summary>
[Event("When a checkpoint in the code was hit in runtime", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Checkpoint")]
public sealed class Checkpoint : Message
{
    [Log("What was reached.")]
    public string Description { get; }

    public Checkpoint(string description)
    {
        Description = description;
    }
}
