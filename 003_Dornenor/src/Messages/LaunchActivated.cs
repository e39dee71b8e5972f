/*
 * An activation record for a plain launch. ToHash hashes a fixed string, so every launch
 * activation gets the same hash. ToLaunchInfo reports the method "navigate", the referrer "launch"
 * and no correlation id.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When the app was activated by launching", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Activation] Launch Activated")]
public class LaunchActivated : Activated, ILaunchSource
{
    public override string ToHash() => ComputeHash("launch_activated");

    public ILaunchInfo ToLaunchInfo() => new LaunchInfo("navigate", "launch", null);
}
