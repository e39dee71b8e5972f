/*
 * Message announcing a completed sign-in, built from the user and the authentication result. The
 * payload carries the user with the access and ID tokens, while the performance metadata from the
 * result is logged but excluded from JSON. The parameterless constructor leaves both payload and
 * metadata null.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

[Event("When the user signed into Dornenor", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Signed In")]
public class SignedIn : Message, Contracts.Dispatchers.IInternalDispatchable
{
    #region Properties (2)

    [Log(Description = "The payload of the message.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public MessagePayload Payload { get; set; }

    [Log(Description = "The performance metadata.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public MicrosoftAuthPerformanceMetadata Metadata { get; private set; }
    #endregion Properties

    #region Constructors (2)

    [JsonConstructor]
    public SignedIn() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SignedIn"/> class.
    ///
    /// Used by the system to notify user has signed into the web app.
    /// </summary>
    /// <param name="user">The user that has signed in</param>
    /// <param name="authResult">The result of the authentication</param>
    public SignedIn(User user, MicrosoftLoggedInResult authResult) : base()
    {
        // The tokens are copied as strings from the result; a null authResult throws
        // NullReferenceException before anything is stored.
        this.Payload = new MessagePayload()
        {
            User = user,
            AccessToken = authResult.AccessToken,
            IdToken = authResult.IdToken
        };

        // Metadata has a private setter and JsonIgnore, so only this constructor fills it and a
        // deserialized instance keeps it null.
        this.Metadata = authResult.PerformanceMetadata;
    }

    #endregion Constructors

    #region Nested Types (1)

    public class MessagePayload
    {
        [Log(Description = "The user signed in.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
        public User User { get; set; }
        /// <summary>
        /// The two token fields carry no Log attribute, unlike User above, though they are
        /// serialized with the rest of the payload.
        /// </summary>
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
    }
    #endregion Nested Types
}
