/*
 * An exception describing a failed WebView2 process. The detailed constructor builds the message
 * and flags the failure as critical unless its kind is one of four recoverable kinds. Kind, reason
 * and exit code carry LogAttribute, so telemetry flattening exports their values. Description and
 * Critical carry none.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Microsoft.Web.WebView2.Core;

namespace Dornenor.Messages;

[Serializable()]
public class WebView2ProcessException : Exception
{
    /// <summary>
    /// Any kind not in this list, such as BrowserProcessExited, makes Critical true.
    /// </summary>
    public static readonly CoreWebView2ProcessFailedKind[] RecoverableFailedKinds =
        [
            CoreWebView2ProcessFailedKind.GpuProcessExited,
            CoreWebView2ProcessFailedKind.RenderProcessExited,
            CoreWebView2ProcessFailedKind.RenderProcessUnresponsive,
            CoreWebView2ProcessFailedKind.UtilityProcessExited
        ];

    [Log("The process failure type.", DataTag.SystemMetadata)]
    public CoreWebView2ProcessFailedKind FailedKind { get; }
    [Log("Why the process failed.", DataTag.SystemMetadata)]
    public CoreWebView2ProcessFailedReason FailedReason { get; }
    [Log("The exit code of the failing process.", DataTag.SystemMetadata)]
    public int ExitCode { get; }
    public string Description { get; }
    public bool Critical { get; }

    /// <summary>
    /// The message-only constructors leave FailedKind and FailedReason at their defaults, ExitCode
    /// 0, Description null and Critical false.
    /// </summary>
    public WebView2ProcessException(string message)
        : base(message)
    {
    }

    public WebView2ProcessException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public WebView2ProcessException()
        : base()
    {
    }

    /// <summary>
    /// Example: exit code 5, RenderProcessExited, reason Crashed and description "x" give the
    /// message "[5]: RenderProcessExited(Crashed) - x", with Critical false.
    /// </summary>
    public WebView2ProcessException(
        CoreWebView2ProcessFailedKind failedKind,
        CoreWebView2ProcessFailedReason failedReason,
        int exitCode,
        string description)
        : base($"[{exitCode}]: {failedKind}({failedReason}) - {description}")
    {
        FailedKind = failedKind;
        FailedReason = failedReason;
        ExitCode = exitCode;
        Description = description;
        Critical = !RecoverableFailedKinds.Contains(failedKind);
    }
}
