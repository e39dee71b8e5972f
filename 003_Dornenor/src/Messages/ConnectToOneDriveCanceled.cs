using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

/// <summary>
/// Logs when connecting to an OneDrive integration is canceled.
/// </summary>
[Event("When connecting to an OneDrive integration is canceled", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connect to OneDrive Canceled")]
public class ConnectToOneDriveCanceled : MessageToWebApp;
