/*
 * An empty message the web app sends to ask the host to download and install an app update; its
 * attributes give logging metadata and a discriminator string.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("A request to download and install the app update", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.UserAction)]
[JsonDiscriminator("[Infrastructure] Install Update")]
public class InstallUpdate : MessageFromWebApp;
