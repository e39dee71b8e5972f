/*
 * Reports a failed in-app review to the web app with the causing exception, which stays out of
 * JSON, and its message text as the payload error.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when the in-app review failed.
/// </summary>
[Event("When the in-app review failed", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] In-App Review Failed")]
public class InAppReviewFailed : MessageToWebApp, IAstray
{
	/// <inheritdoc/>
	[Log("The exception causing in-app review to fail.")]
	[JsonIgnore]
	public Exception? Exception { get; }

	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; }

	/// <summary>
	/// Parameterless constructor for System.Text.Json.
	/// </summary>
	[JsonConstructor]
	private InAppReviewFailed()
	{
	}

	/// <summary>
	/// A null exception is accepted: the payload is still created, with Error null through the
	/// null-conditional read.
	/// </summary>
	public InAppReviewFailed(Exception? exception)
	{
		Exception = exception;
		Payload = new MessagePayload
		{
			Error = exception?.Message
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// Null whenever the constructor received no exception.
		/// </summary>
		[JsonPropertyName("error")]
		public string? Error { get; set; }
	}
}
