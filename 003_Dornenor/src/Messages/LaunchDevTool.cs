using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    /// <summary>
    /// Represents a message indicating a request to launch a DevTool from a web application.
    /// </summary>
    /// <remarks>The <see cref="LaunchDevTool"/> class encapsulates a message sent from a web application to
    /// request the launch of a DevTool.</remarks>
    [Event("A request to launch Dornenor DevTool",
        DiagnosticLevel.Optional,
        DataClassification.ProductServicePerformance,
        EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Launch Dornenor DevTool")]
    public class LaunchDevTool : MessageFromWebApp, IInternalDispatchable
    {
    }
}
