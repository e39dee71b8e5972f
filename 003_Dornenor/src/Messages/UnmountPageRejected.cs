/*
 * Message reporting that an UnmountPage request was rejected, with the reason kept as the text of
 * an enum value.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the UnmountPage request is rejected", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Unmount Page Rejected")]
    public class UnmountPageRejected : Message
    {
        [Log("Reason why the UnmountPage request is rejected", DataTag.SystemMetadata, typeof(UnmountPageRejectedReason), LogFieldTypeFormat.Raw)]
        public string Reason { get; }

        [JsonConstructor]
        public UnmountPageRejected() { }

        public UnmountPageRejected(UnmountPageRejectedReason reason)
        {
            // Stores the enum name rather than the enum, so the logged value is text while the Log
            // attribute still names the enum type. A cast value with no named member, such as 99,
            // becomes "99".
            Reason = reason.ToString();
        }
    }

    
}
