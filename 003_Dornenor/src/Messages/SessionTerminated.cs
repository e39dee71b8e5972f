/*
 * Status message reporting that the web app ended its session; it passes Initialized to the base,
 * so ending a session returns the status to Initialized rather than to a separate terminated
 * status.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When the web app terminated its session", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Web App Session Terminated")]
public class SessionTerminated : WebAppStatusUpdated
{
    public SessionTerminated() : base(WebAppStatus.Initialized)
    {
    }
}
