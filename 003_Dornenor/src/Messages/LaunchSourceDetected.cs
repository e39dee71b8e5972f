/*
 * A message that tells the web app how the app was activated. The constructor turns any
 * ILaunchInfo into the concrete LaunchInfo type that the payload declares, so the payload always
 * holds that concrete type. DispatchAfter is overridden to Initialized instead of the
 * SessionEstablished default.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When the app detected where and how the app was activated", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Launch Source Detected")]
public class LaunchSourceDetected : MessageToWebApp
{
    [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata,
        DispatchAfterStatus.Initialized, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

    [Log("The payload of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("payload")]
    public MessagePayload Payload { get; private set; }

    public LaunchSourceDetected(ILaunchInfo launchInfo)
    {
        // An argument that is already a LaunchInfo is reused as is. Any other implementation is
        // copied field by field into a new LaunchInfo.
        var launchInfoEntity = launchInfo as LaunchInfo;
        // A null launchInfo also reaches this branch, and reading launchInfo.Method then throws
        // NullReferenceException.
        if (launchInfoEntity is null)
        {
            launchInfoEntity = new LaunchInfo(launchInfo.Method, launchInfo.Referrer, launchInfo.CorrelationId);
        }

        Payload = new MessagePayload
        {
            LaunchInfo = launchInfoEntity
        };
    }

    /// <summary>
    /// This constructor is used for deserialization, and the private Payload setter is filled from
    /// JSON.
    /// </summary>
    [JsonConstructor]
    private LaunchSourceDetected()
    {
    }

    public class MessagePayload
    {
        [Log("The info about how Dornenor was launched.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        [JsonPropertyName("launchInfo")]
        public LaunchInfo LaunchInfo { get; set; }
    }
}
