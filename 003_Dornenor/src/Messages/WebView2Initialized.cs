/*
 * Empty message recording that a WebView2 finished initializing. It holds nothing beyond event
 * metadata and its discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When a WebView2 was initialized", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 Initialized")]
    public class WebView2Initialized : Message { }
}
