/*
 * Message reporting that a feature flag refresh timed out, marked with IAstray and logged at the
 * Optional diagnostic level.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;

[Event("When refreshing feature flags timed out.", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Refresh Feature Flags Timed Out")]
public class RefreshFeatureFlagsTimedOut : Message, IAstray
{
    public Exception Exception { get; }
}
