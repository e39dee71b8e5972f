/*
 * Empty message recording that the web app was navigated in WebView2. Only its event metadata and
 * discriminator distinguish it.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the web app was navigated in WebView2.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Web App Navigated")]
    public class WebAppNavigated : Message { }
}
