/*
 * A dispatchable event for WebView2 failing to initialize because the runtime is missing. As an
 * IAstray, it makes UTelLogger queue an extra AstrayHistory record. Its Exception property carries
 * no LogAttribute.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event(
     "When initializing WebView2 failed due to missing runtime",
     DiagnosticLevel.Optional,
     DataClassification.ProductServicePerformance,
     EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] WebView2 Runtime Not Found")]
public class WebView2RuntimeNotFound : Message, IInternalDispatchable, IAstray
{
    public Exception Exception { get; }
}
