/*
 * Carries a refreshed ECSConfiguration of feature flag values as an internally dispatched message,
 * logging the whole configuration.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when feature flags were refreshed.
/// </summary>
[Event("When feature flag values are refreshed", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Feature Flags Refreshed")]
public class FeatureFlagsRefreshed : Message, IInternalDispatchable
{
	/// <summary>
	/// The feature flags.
	/// </summary>
	[Log("The feature flags.")]
	public ECSConfiguration FeatureFlags { get; private set; } = default!;

	/// <summary>
	/// Stores the reference as given; the default! initializer only silences nullability warnings,
	/// so an instance from the private constructor holds null until set.
	/// </summary>
	public FeatureFlagsRefreshed(ECSConfiguration featureFlags)
	{
		FeatureFlags = featureFlags;
	}

	[JsonConstructor]
	private FeatureFlagsRefreshed()
	{
	}
}
