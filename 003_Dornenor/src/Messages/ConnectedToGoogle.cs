/*
 * Sent to the web app once a Google integration is connected. The payload carries the integration
 * slug, an access token, a subject id and an expiry in seconds. Dispatch waits for the Initialized
 * status.
 */
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When a Google integration was connected", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connected to Google")]
public class ConnectedToGoogle : MessageToWebApp
{
    [Log("After which app status will the message be dispatched to the web app.", 
        type: DispatchAfterStatus.Initialized)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter
    {
        get => DispatchAfterStatus.Initialized;
    }

    /// <summary>
    /// Slug and ExpiresIn carry Log attributes; AccessToken and SubjectId do not.
    /// </summary>
    [Log("The payload of the message.")]
    [JsonPropertyName("payload")]
    public MessagePayload Payload
    {
        get;
        set;
    }

    [JsonConstructor]
    private ConnectedToGoogle() : base()
    {
    }

    /// <summary>
    /// Copies the four values into a new payload. ExpiresIn is a relative count of seconds, not a
    /// timestamp; for example, 3600 means one hour from now.
    /// </summary>
    public ConnectedToGoogle(string slug, string accessToken, string subjectId, int expiresIn)
    {
        this.Payload = new()
        {
            Slug = slug,
            AccessToken = accessToken,
            SubjectId = subjectId,
            ExpiresIn = expiresIn,
        };
    }

    public class MessagePayload
    {
        [Log("The type of the Google integration.")]
        [JsonPropertyName("slug")]
        public string Slug
        {
            get;
            set;
        }

        [JsonPropertyName("accessToken")]
        public string AccessToken
        {
            get;
            set;
        }

        [JsonPropertyName("subjectId")]
        public string SubjectId
        {
            get;
            set;
        }

        [JsonPropertyName("expiresIn")]
        [Log("The number of seconds from now till the access token expires.")]
        public int ExpiresIn
        {
            get;
            set;
        }
    }
}
