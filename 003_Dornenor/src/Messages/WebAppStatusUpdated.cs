/*
 * Abstract base for messages from the web app that report a status. A subclass fixes the status
 * through the protected constructor.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    public abstract class WebAppStatusUpdated : MessageFromWebApp
    {
        /// <summary>
        /// Kept out of JSON; the public setter still lets the status change after construction.
        /// </summary>
        [Log("The status of the web app.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public WebAppStatus Status { get; set; }

        protected WebAppStatusUpdated(WebAppStatus status)
        {
            Status = status;
        }
    }
}
