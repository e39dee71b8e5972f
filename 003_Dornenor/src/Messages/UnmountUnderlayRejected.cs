/*
 * Message reporting that an UnmountUnderlay request was rejected, keeping the reason as the name
 * of an enum value.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the UnmountUnderlay request is rejected", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Unmount Underlay Rejected")]
    public class UnmountUnderlayRejected : Message
    {
        [Log("Reason why the UnmountUnderlay request is rejected", DataTag.SystemMetadata, typeof(UnmountUnderlayRejectedReason), LogFieldTypeFormat.Raw)]
        public string Reason { get; }

        [JsonConstructor]
        public UnmountUnderlayRejected() { }

        public UnmountUnderlayRejected(UnmountUnderlayRejectedReason reason)
        {
            // Converts the enum to its member name, or to its number if no member matches. The
            // parameterless JSON constructor instead leaves Reason null.
            Reason = reason.ToString();
        }
    }
}
