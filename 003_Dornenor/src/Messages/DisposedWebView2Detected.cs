/*
 * Signals internally that a disposed WebView2 was detected, carrying the triggering exception; it
 * has no payload and derives from Message, not a web-app message.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when a disposed WebView2 was detected.
/// </summary>
[Event("When a disposed WebView2 was detected", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Disposed WebView2 Detected")]
public class DisposedWebView2Detected : Message, IInternalDispatchable, IAstray
{
	/// <inheritdoc/>
	[Log("The exception indicating a disposed WebView2.")]
	[JsonIgnore]
	public Exception? Exception { get; }

	/// <summary>
	/// Exception is get-only and JSON-ignored, so only instances built here carry it; deserialized
	/// ones hold null.
	/// </summary>
	public DisposedWebView2Detected(Exception exception)
	{
		Exception = exception;
	}

	[JsonConstructor]
	private DisposedWebView2Detected()
	{
	}
}
