/*
 * Empty message recording that a WebView2 began initializing. It carries only event metadata and
 * its discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When a WebView2 started to initialize", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 Initialization Started")]
    public class WebView2InitializationStarted : Message { }
}
