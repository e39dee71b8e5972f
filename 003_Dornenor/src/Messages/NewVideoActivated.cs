namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Activation through the new video endpoint, forwarded to the web app. As a launch source, it
/// reports the launch kind "new_video".
/// </summary>
[Event("When the app was activated by the new video endpoint", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Activation] New video Activated")]
public class NewVideoActivated : MessageToWebApp, ILaunchSource
{
    #region Properties (1)

    /// <summary>
    /// Get-only with no setter. Deserialization through the public JsonConstructor therefore leaves
    /// it null unless the serializer binds it otherwise.
    /// </summary>
    [Log(Description = "The info of the referrer activating the app through the new video endpoint.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonPropertyName("referrer")]
    public Referrer Referrer { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="NewVideoActivated"/> class.
    ///
    /// Used by the system to dispatch a message to navigate the web app to create a new video project.
    /// </summary>
    [JsonConstructor]
    public NewVideoActivated() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NewVideoActivated"/> class.
    /// </summary>
    /// <param name="referrer">The referrer of the new video activation</param>
    public NewVideoActivated(Referrer referrer) : base()
    {
        // A null referrer is allowed. ToLaunchInfo handles it.
        this.Referrer = referrer;
    }
    #endregion Constructors

    #region Methods (1)

    /// <inheritdoc/>
    public ILaunchInfo ToLaunchInfo()
    {
        // Null-conditional access yields a null alias and a null correlation id when no referrer
        // was supplied.
        return new LaunchInfo("new_video", Referrer?.Alias, Referrer?.CorrelationId);
    }

    #endregion Methods
}
