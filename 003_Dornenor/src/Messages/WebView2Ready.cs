/*
 * A dispatchable event, carrying no data, that marks WebView2 as ready to navigate. Its event
 * metadata and JSON discriminator come entirely from the attributes.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event(
     "When WebView2 was ready to perform navigation",
     DiagnosticLevel.Optional,
     DataClassification.ProductServicePerformance,
     EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] WebView2 Ready")]
public class WebView2Ready : Message, IInternalDispatchable
{
}
