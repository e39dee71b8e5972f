using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    /// <summary>
    /// When Dornenor DevTool was launched.
    /// </summary>
    [Event("When Dornenor DevTool was launched",
     DiagnosticLevel.Optional,
     DataClassification.ProductServicePerformance,
     EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Dornenor DevTool Launched")]
    public class DevToolLaunched : Message, IInternalDispatchable
    {
    }
}
