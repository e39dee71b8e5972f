/*
 * Sends the access and ID tokens from a completed OneDrive connect to the web app inside a
 * serialized payload.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when an OneDrive integration was connected.
/// </summary>
[Event("When an OneDrive integration was connected", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connected to OneDrive")]
public class ConnectedToOneDrive : MessageToWebApp
{
	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	/// <summary>
	/// Leaves Payload null for the serializer to fill.
	/// </summary>
	[JsonConstructor]
	private ConnectedToOneDrive()
	{
	}

	/// <summary>
	/// Either token may be null; both are stored unchanged in a new payload.
	/// </summary>
	public ConnectedToOneDrive(string? accessToken, string? idToken)
	{
		Payload = new MessagePayload
		{
			AccessToken = accessToken,
			IdToken = idToken,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// Neither token property carries a Log attribute; each is serialized under its camel-case
		/// JSON name.
		/// </summary>
		[JsonPropertyName("accessToken")]
		public string? AccessToken { get; set; }

		[JsonPropertyName("idToken")]
		public string? IdToken { get; set; }
	}
}
