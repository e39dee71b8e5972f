/*
 * Message reporting that WebView2 failed to initialize, pairing the target URI with the exception
 * that caused the failure. It is marked as a required diagnostic event.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    [Event("When WebView2 initialization failed", DiagnosticLevel.Required, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 Init Failed")]
    public class WebView2InitFailed : Message, IAstray, IInternalDispatchable
    {
        /// <summary>
        /// Unlike Exception, this property has no Log attribute, so the URI is not among the logged
        /// fields declared here.
        /// </summary>
        public Uri TargetUri { get; }

        [Log("The exception causing initializing WebView2 to fail.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public Exception Exception { get; }

        public WebView2InitFailed(Uri targetUri, Exception exception)
        {
            TargetUri = targetUri;
            Exception = exception;
        }
    }
}
