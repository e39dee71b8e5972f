using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    /// <summary>
    /// Represents an event that occurs when the process is bootstrapped.
    /// This message is used to signal that the application process has completed its initialization phase.
    /// </summary>
    [Event("When the process was bootstrapped",
        DiagnosticLevel.Optional,
        DataClassification.ProductServicePerformance,
        EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Process Bootstrapped")]
    public class ProcessBootstrapped : Message, IInternalDispatchable
    {
    }
}
