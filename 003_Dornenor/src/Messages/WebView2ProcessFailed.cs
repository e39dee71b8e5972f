/*
 * A dispatchable event reporting a crashed WebView2 process. It carries a WebView2ProcessException
 * built from the failure details, and a Critical flag copied from it. Implementing IAstray makes
 * UTelLogger add an AstrayHistory record for it. JsonIgnore keeps the exception and flag out of
 * JSON serialization.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Microsoft.Web.WebView2.Core;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event(
     "When WebView2 process crashed",
     DiagnosticLevel.Required,
     DataClassification.ProductServicePerformance,
     EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] WebView2 Process Failed")]
public class WebView2ProcessFailed : Message, IInternalDispatchable, IAstray
{
    [Log(
        "Whether the failure is critical to a point causing the app to not be functional.",
        DataTag.SystemMetadata)]
    [JsonIgnore]
    public bool Critical { get; }

    /// <summary>
    /// The extra type argument names the concrete exception type behind this Exception-typed
    /// property.
    /// </summary>
    [Log(
        "The exception causing the process to fail.",
        DataTag.SystemMetadata,
        typeof(WebView2ProcessException))]
    [JsonIgnore]
    public Exception Exception => ProcessException;
    [JsonIgnore]
    public WebView2ProcessException ProcessException { get; }

    public WebView2ProcessFailed(
        CoreWebView2ProcessFailedKind failedKind,
        CoreWebView2ProcessFailedReason failedReason,
        int exitCode,
        string description)
    {
        // The exception is thrown and caught so that StackTrace is filled in. An exception that is
        // only constructed has a null stack trace.
        try
        {
            throw new WebView2ProcessException(
                failedKind: failedKind,
                failedReason: failedReason,
                exitCode: exitCode,
                description: description);
        }
        catch (WebView2ProcessException processException)
        {
            ProcessException = processException;
        }

        Critical = ProcessException.Critical;
    }
}
