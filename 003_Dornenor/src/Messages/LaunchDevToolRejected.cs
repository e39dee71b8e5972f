using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    /// <summary>
    /// When request to launch Dornenor DevTool was rejected.
    /// </summary>
    [Event("When request to launch Dornenor DevTool was rejected",
        DiagnosticLevel.Optional,
        DataClassification.ProductServicePerformance,
        EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Launch Dornenor DevTool Rejected")]
    public class LaunchDevToolRejected : Message, IInternalDispatchable
    {
    }
}
