using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

/// <summary>
/// Logs when an in-app review is cancelled.
/// </summary>
[Event("When an in-app review was cancelled", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] In-App Review Cancelled")]
public class InAppReviewCancelled : MessageToWebApp;
