namespace Dornenor.Messages;

using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// User request to sign in, classified as a user action.
/// </summary>
[Event("A request to sign into Dornenor", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.UserAction)]
[JsonDiscriminator("[Auth] Sign In")]
public class SignIn : Message, Contracts.Dispatchers.IInternalDispatchable
{
    #region Properties (1)

    /// <summary>
    /// The setter is public, so handlers can replace the payload after construction.
    /// </summary>
    [Log(Description = "The payload of the message.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public MessagePayload Payload { get; set; }
    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Deserialization constructor. Payload is filled afterwards through its public setter.
    /// </summary>
    [JsonConstructor]
    private SignIn() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SignIn"/> class.
    ///
    /// Used by the system to sign a user into Dornenor.
    /// </summary>
    /// <param name="user">The user to sign in to Dornenor</param>
    public SignIn(User user) : base()
    {
        // User is stored without a null check, so a null user gives a payload with a null User.
        this.Payload = new MessagePayload()
        {
            User = user
        };
    }

    #endregion Constructors

    #region Nested Types (1)

    /// <summary>
    /// Holds only the user. No credentials travel with a sign-in request.
    /// </summary>
    public class MessagePayload
    {
        [Log(Description = "The user to be signed in.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
        public User User { get; set; }
    }
    #endregion Nested Types
}
