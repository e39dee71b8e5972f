using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when a connect to a Google integration was requested.
/// </summary>
[Event("A request to connect to a Google integration", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connect to Google")]
public class ConnectToGoogle : MessageFromWebApp
{
	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	/// <summary>
	/// Used only when deserializing a message from the web app.
	/// </summary>
	[JsonConstructor]
	private ConnectToGoogle()
	{
	}

	/// <summary>
	/// Both values land in the payload, so a deserialized message and a constructed one have the
	/// same shape.
	/// </summary>
	public ConnectToGoogle(string slug, string authorizationCode)
	{
		Payload = new MessagePayload
		{
			Slug = slug,
			AuthorizationCode = authorizationCode,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// Only the slug is logged; the authorization code has no Log attribute.
		/// </summary>
		[Log("The type of the Google integration.")]
		[JsonPropertyName("slug")]
		public string? Slug { get; set; }

		/// <summary>
		/// Non-nullable by declaration, but deserialization leaves it null if the JSON omits it.
		/// </summary>
		[JsonPropertyName("authorizationCode")]
		public string AuthorizationCode { get; set; } = default!;
	}
}
