/*
 * An internal message with no payload that marks the web app as ready to be brought to the
 * foreground. It implements IInternalDispatchable rather than the web-app dispatch interface.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages
{
    [Event("When the web app is ready to be brought to the foreground", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Main App Launched")]
    public class MainAppLaunched : Message, IInternalDispatchable
    {
    }
}
