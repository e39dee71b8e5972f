/*
 * Activation message for a protocol launch, holding the target URI and a handled flag that any
 * receiver can set once through PreventDefault. The flag is exposed read-only as Handled, and
 * ToHash keys the message on the URI alone.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("When the app was activated by protocol", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Activation] Protocol Activated")]
public class ProtocolActivated : Activated
{
    #region Properties (3)
    [JsonPropertyName("targetUri")]
    public Uri TargetUri { get; private set; }

    [JsonPropertyName("handled")]
    private bool IsHandled { get; set; }

    [JsonIgnore]
    public bool Handled => this.IsHandled;
    #endregion Properties

    #region Constructors (2)
    public ProtocolActivated(Uri targetUri) : base()
    {
        this.TargetUri = targetUri;
    }

    [JsonConstructor]
    private ProtocolActivated() : base()
    {
    }
    #endregion Constructors

    #region Methods (2)

    /// <summary>
    /// One-way switch. Once set, the flag is never cleared.
    /// </summary>
    public void PreventDefault() => this.IsHandled = true;

    /// <inheritdoc/>
    public override string ToHash()
    {
        // The handled flag is not part of the hash, so two activations with the same URI hash
        // alike whether or not one was handled; a null URI yields just the prefix and the
        // separator.
        return ComputeHash($"protocol_activated|{this.TargetUri}");
    }
    #endregion Methods
}
