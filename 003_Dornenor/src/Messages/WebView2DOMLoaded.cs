/*
 * Empty message recording that the WebView2 DOM finished loading. It carries only its event
 * metadata and discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When WebView2 DOM was loaded.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 DOM Loaded")]
    public class WebView2DOMLoaded : Message { }
}
