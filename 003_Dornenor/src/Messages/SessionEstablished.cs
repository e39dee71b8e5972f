/*
 * Status message reporting that the web app established a session; its only work is passing the
 * SessionEstablished status to the WebAppStatusUpdated base.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When a session was established in the web app", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Web App Session Established")]
public class SessionEstablished : WebAppStatusUpdated
{
    public SessionEstablished() : base(WebAppStatus.SessionEstablished)
    {
    }
}
