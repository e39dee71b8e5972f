/*
 * Message recording a failed WebView2 navigation to the web app. Its constructor wraps the
 * WebView2 error status and the response status code in a nested exception type. It then throws
 * that exception and catches it at once, so the stored exception carries a stack trace.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Microsoft.Web.WebView2.Core;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    [Event("When WebView2 navigation to web app failed.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] WebView2 Navigation Failed")]
    public class WebView2NavigationFailed : Message, IAstray
    {
        [Log("The exception leading to the failure.", DataTag.SystemMetadata, typeof(WebView2NavigationException), LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public Exception Exception { get; }

        public WebView2NavigationFailed(CoreWebView2WebErrorStatus status, int statusCode)
        {
            // Throwing fills in the exception's stack trace, which a merely constructed exception
            // lacks. The catch then stores the thrown instance.
            try
            {
                throw new WebView2NavigationException(status, statusCode);
            }
            catch (Exception exception)
            {
                Exception = exception;
            }
        }
        [Serializable]
        public class WebView2NavigationException : Exception
        {
            [Log("The status of the navigation failure.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
            public CoreWebView2WebErrorStatus Status { get; }

            [Log("The status code of the navigation response.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
            public int StatusCode { get; }

            /// <summary>
            /// Chains to the parameterless constructor, so the exception message is the default one
            /// and the details live only in Status and StatusCode.
            /// </summary>
            public WebView2NavigationException(CoreWebView2WebErrorStatus status, int statusCode) : this()
            {
                Status = status;
                StatusCode = statusCode;
            }
            /// <summary>
            /// These protected constructors follow the standard set of exception constructors but
            /// can be reached only from derived types.
            /// </summary>
            protected WebView2NavigationException(string message) : base(message) { }
            protected WebView2NavigationException(string message, Exception innerException) : base(message, innerException) { }
            protected WebView2NavigationException() { }
        }
    }
}
