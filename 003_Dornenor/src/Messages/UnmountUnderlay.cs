/*
 * Empty request message asking for the current underlay to be unmounted. Apart from event metadata
 * and its discriminator it carries nothing.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    [Event("A request to unmount the current underlay", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Unmount Underlay")]
    public class UnmountUnderlay : Message { }
}
