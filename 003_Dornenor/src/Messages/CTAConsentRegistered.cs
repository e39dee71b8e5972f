/*
 * Records whether the CTA consent was given, as a message that derives from Message rather than a
 * web-app message and is marked for internal dispatch.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when a CTA consent was registered.
/// </summary>
[Event("When a CTA consent was registered", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] CTA Consent Registered")]
public class CTAConsentRegistered : Message, IInternalDispatchable
{
	[Log("Whether the CTA consent is given.")]
	public bool Agreed { get; private set; }

	/// <summary>
	/// Sets Agreed once; the private setter keeps it fixed afterward.
	/// </summary>
	public CTAConsentRegistered(bool agreed)
	{
		Agreed = agreed;
	}

	[JsonConstructor]
	private CTAConsentRegistered()
	{
	}
}
