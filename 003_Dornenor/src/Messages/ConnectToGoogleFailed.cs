/*
 * Reports a failed Google integration connect to the web app, carrying the integration slug and an
 * error text in a serialized payload. Dispatch is pinned to after the Initialized status, and the
 * IAstray Exception is kept out of the JSON.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when connecting to a Google integration failed.
/// </summary>
[Event("When connecting to a Google integration failed", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connect to Google Failed")]
public class ConnectToGoogleFailed : MessageToWebApp, IAstray
{
	/// <inheritdoc/>
	[Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized)]
	[JsonIgnore]
	public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; private set; }

	/// <inheritdoc cref="IAstray.Exception"/>
	[JsonIgnore]
	public Exception? Exception { get; private set; }

	/// <summary>
	/// Lets System.Text.Json create an instance without arguments.
	/// </summary>
	[JsonConstructor]
	private ConnectToGoogleFailed()
	{
	}

	/// <summary>
	/// Both arguments go into the payload, the only property declared here that is serialized,
	/// since DispatchAfter and Exception are JSON-ignored.
	/// </summary>
	public ConnectToGoogleFailed(string slug, string error)
	{
		Payload = new MessagePayload
		{
			Slug = slug,
			Error = error,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		[Log("The type of the Google integration")]
		[JsonPropertyName("slug")]
		public string? Slug { get; set; }

		/// <summary>
		/// Serialized as "error"; unlike Slug it carries no Log attribute.
		/// </summary>
		[JsonPropertyName("error")]
		public string? Error { get; set; }
	}
}
