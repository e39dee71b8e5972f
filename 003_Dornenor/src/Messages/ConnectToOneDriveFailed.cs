/*
 * Reports a failed OneDrive connect to the web app, keeping the causing exception in process and
 * sending only its message text as the payload error.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when connecting to an OneDrive integration failed.
/// </summary>
[Event("When connecting to an OneDrive integration failed", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connect to OneDrive Failed")]
public class ConnectToOneDriveFailed : MessageToWebApp, IAstray
{
	/// <inheritdoc/>
	[Log("The exception causing the connect to OneDrive request to fail.")]
	[JsonIgnore]
	public Exception? Exception { get; }

	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	[JsonConstructor]
	private ConnectToOneDriveFailed()
	{
	}

	/// <summary>
	/// exception must not be null, since its Message is read directly; the exception itself is
	/// JSON-ignored and get-only, so a deserialized instance has none.
	/// </summary>
	public ConnectToOneDriveFailed(Exception exception)
	{
		Exception = exception;
		Payload = new MessagePayload
		{
			Error = exception.Message,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// Serialized as "error" with no Log attribute of its own.
		/// </summary>
		[JsonPropertyName("error")]
		public string? Error { get; set; }
	}
}
