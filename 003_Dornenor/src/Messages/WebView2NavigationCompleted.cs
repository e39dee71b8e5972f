/*
 * Empty message recording that WebView2 completed navigation to the web app. It holds no data of
 * its own.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When WebView2 navigation to web app was completed.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 Navigation Completed")]
    public class WebView2NavigationCompleted : Message { }
}
