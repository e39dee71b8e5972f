using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when a local file was loaded.
/// </summary>
[Event("When a local file was loaded", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Asset] File Loaded")]
public class FileLoaded : MessageToWebApp
{
	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	/// <summary>
	/// The id must match the file request it answers.
	/// </summary>
	public FileLoaded(string id)
	{
		// Only the id crosses to the web app, not the file contents.
		Payload = new MessagePayload
		{
			Id = id
		};
	}

	/// <summary>
	/// Initialize a new instance of FileLoaded message.
	/// Only for JSON deserialization use.
	/// </summary>
[JsonConstructor]
	private FileLoaded()
	{
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// The ID of the file request.
		/// </summary>
		[Log("The ID of the file request.")]
		[JsonPropertyName("id")]
		public string? Id { get; set; }
	}
}
