/*
 * Message recording a web app reload with two flags: whether the user started it and whether the
 * navigation is a redirect. Both are fixed at construction.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    [Event("When the web app was reloaded", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Web App Reload Triggered")]
    public class WebAppReloadTriggered : Message
    {
        [Log("Whether the reload was initiated by the user.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        public bool IsUserInitiated { get; }

        [Log("Whether the navigation is a redirect", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        public bool IsRedirected { get; }

        /// <summary>
        /// This is the only constructor, so both flags must be given, and as get-only properties
        /// they cannot change afterward.
        /// </summary>
        public WebAppReloadTriggered(bool isUserInitiated, bool isRedirected)
        {
             IsUserInitiated = isUserInitiated;
             IsRedirected = isRedirected;
        }
    }
}
