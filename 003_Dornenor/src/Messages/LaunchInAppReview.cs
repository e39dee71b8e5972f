/*
 * An empty message the web app sends to ask the host to show an in-app review prompt; only its
 * attributes give it logging metadata and a discriminator.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("A request to launch an in-app review", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Launch In-App Review")]
public class LaunchInAppReview : MessageFromWebApp
{
}
