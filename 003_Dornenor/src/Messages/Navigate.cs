/*
 * Message sent to the web app asking it to go to a URI. It carries the target as a string payload
 * and an optional referrer. The system builds it with the public constructor, while the private
 * parameterless constructor serves deserialization. Through ToLaunchInfo it also reports itself as
 * a launch of kind navigate, tagged with the referrer's alias and correlation id.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("A request to navigate to the specified location", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Web App Navigate")]
public class Navigate : MessageToWebApp, ILaunchSource
{
    #region Properties (3)

    /// <inheritdoc/>
    [Log(Description = "After which app status will the message be dispatched to the web app.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw, Type = DispatchAfterStatus.Initialized)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

    /// <summary>
    /// Serialized under payload as a nested object, so the web app reads the target as
    /// payload.targetUri.
    /// </summary>
    [Log(Description = "The payload of the message.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; set; }

    /// <summary>
    /// Left null when the caller omits it, and the private setter means only this class can assign
    /// it.
    /// </summary>
    [Log(Description = "The info of the referrer activating the app through launch or navigation.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonPropertyName("referrer")]
    public Referrer Referrer { get; private set; }
    #endregion Properties

    #region Constructors (2)

    [JsonConstructor]
    private Navigate() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Navigate"/> class.
    ///
    /// Used by the system to dispatch a message to the specified URI.
    /// </summary>
    /// <param name="targetUri">The target URI</param>
    /// <param name="referrer">The referrer of the navigation</param>
    public Navigate(Uri targetUri, Referrer referrer = null) : base()
    {
        // Stores Uri.ToString, the canonical form rather than the raw input text; a null targetUri
        // throws here before Payload is assigned.
        this.Payload = new MessagePayload() { TargetUri = targetUri.ToString() };
        this.Referrer = referrer;
    }

    #endregion Constructors

    #region Methods (1)

    /// <inheritdoc/>
    public ILaunchInfo ToLaunchInfo()
    {
        // With no referrer, both alias and correlation id pass as null while the kind stays
        // navigate.
        return new LaunchInfo("navigate", Referrer?.Alias, Referrer?.CorrelationId);
    }

    #endregion Methods

    #region Nested Types (1)

    /// <summary>
    /// The internal message payload of the message.
    /// </summary>
    public class MessagePayload
    {
        #region Properties (1)

        [JsonPropertyName("targetUri")]
        public string TargetUri { get; set; }

        #endregion Properties
    }

    #endregion Nested Types
}
