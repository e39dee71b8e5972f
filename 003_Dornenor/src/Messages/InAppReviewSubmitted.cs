using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when an in-app review is submitted.
/// </summary>
[Event("When the in-app review was submitted", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] In-App Review Submitted")]
public class InAppReviewSubmitted : MessageToWebApp
{
	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload Payload { get; }

	/// <summary>
	/// Used only when deserializing; the getter-only Payload stays null despite its non-nullable
	/// type.
	/// </summary>
	[JsonConstructor]
	private InAppReviewSubmitted()
	{
	}

	/// <summary>
	/// The payload is always set on this path.
	/// </summary>
	public InAppReviewSubmitted(bool isReviewUpdated)
	{
		Payload = new MessagePayload
		{
			IsReviewUpdated = isReviewUpdated,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// True when an existing review was changed rather than a new one given.
		/// </summary>
		[Log("Whether the review was updated.")]
		[JsonPropertyName("isReviewUpdated")]
		public bool IsReviewUpdated { get; set; }
	}
}
