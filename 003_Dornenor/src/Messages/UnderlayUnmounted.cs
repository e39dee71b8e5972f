/*
 * Message naming the underlay about to be unmounted through its route key, which is set once in
 * the public constructor and cannot change afterward.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;
using System.Text.Json.Serialization;
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.Messages
{
    [Event("The current underlay was unmounted", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Underlay Unmounted")]
    public class UnderlayUnmounted : Message
    {
        [Log("The route key of the underlay to be unmounted.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        public IUnderlayRouteKey RouteKey { get; }

        public UnderlayUnmounted(IUnderlayRouteKey routeKey)
        {
            RouteKey = routeKey;
        }

        /// <summary>
        /// Used for deserialization. An instance built here keeps RouteKey null because nothing
        /// else can assign the get-only property.
        /// </summary>
        [JsonConstructor]
        private UnderlayUnmounted() { }
    }
}
