/*
 * Message reporting which underlay the router navigated to, identified by a route key that is
 * fixed once the message is built.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;
using System.Text.Json.Serialization;
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.Messages
{
    [Event("The specified page was navigated to", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Underlay Navigated")]
    public class UnderlayNavigated : Message
    {
        [Log("The route key of the underlay the router navigated to.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        public IUnderlayRouteKey RouteKey { get; }
        public UnderlayNavigated(IUnderlayRouteKey routeKey)
        {
            RouteKey = routeKey;
        }

        /// <summary>
        /// Leaves RouteKey null, because a get-only property can be assigned only in a constructor
        /// and only the public one assigns it.
        /// </summary>
        [JsonConstructor]
        private UnderlayNavigated() { }
    }
}
