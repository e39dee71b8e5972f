namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// A user action that records a call-to-action consent choice. It is classified as usage data.
/// </summary>
[Event("A request to register a CTA consent", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.UserAction)]
[JsonDiscriminator("[Infrastructure] Register CTA Consent")]
public class RegisterCTAConsent : Message, IInternalDispatchable
{
    #region Properties (1)

    /// <summary>
    /// The private setter lets the JSON constructor path populate it. The constructor sets it
    /// otherwise.
    /// </summary>
    [Log(Description = "Whether the CTA consent was given.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public bool Agreed { get; private set; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="RegisterCTAConsent"/> class.
    ///
    /// Used by the system to register a CTA consent.
    /// </summary>
    /// <param name="agreed">Whether the CTA consent the user made was to agree to installing the desktop app or not</param>
    public RegisterCTAConsent(bool agreed) : base()
    {
        // False records a decline and is still a registered consent answer, not a missing one.
        this.Agreed = agreed;
    }

    /// <summary>
    /// Used by System.Text.Json to rebuild the message and then set Agreed.
    /// </summary>
    [JsonConstructor]
    private RegisterCTAConsent() : base()
    {
    }
    #endregion Constructors
}
