/*
 * Web app status message that always reports the Initialized status by passing it to the shared
 * base constructor. It adds no other data.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    [Event("When the web app was initialized", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Web App Initialized")]
    public class WebAppInitialized : WebAppStatusUpdated
    {
        public WebAppInitialized() : base(WebAppStatus.Initialized) { }
    }
}
