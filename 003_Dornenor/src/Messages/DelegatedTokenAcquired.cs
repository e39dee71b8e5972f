using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when delegated token is acquired.
/// </summary>
[Event("When delegated token is acquired", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Delegated token acquired")]
public class DelegatedTokenAcquired : MessageToWebApp, IInternalDispatchable
{
	/// <inheritdoc/>
	[Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata, DispatchAfterStatus.Initialized)]
	[JsonIgnore]
	public override DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

	/// <summary>
	/// The performance metadata.
	/// </summary>
	[Log("The performance metadata.")]
	[JsonIgnore]
	public MicrosoftAuthPerformanceMetadata? Metadata { get; private set; }

	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	/// <summary>
	/// Used only when deserializing; Metadata has no JSON name and stays null here.
	/// </summary>
	[JsonConstructor]
	private DelegatedTokenAcquired()
	{
	}

	/// <summary>
	/// The message id must echo the id of the AcquireDelegatedToken request, so the web app can
	/// match the reply to its request.
	/// </summary>
	public DelegatedTokenAcquired(string messageId, MicrosoftLoggedInResult authResult)
	{
		// Performance metadata is logged but JSON-ignored, so it never reaches the web app.
		Metadata = authResult.PerformanceMetadata;
		// Tokens go into the payload without a Log attribute, so they reach the web app but not
		// telemetry.
		Payload = new MessagePayload
		{
			MessageId = messageId,
			AccessToken = authResult.AccessToken,
			IdToken = authResult.IdToken,
		};
	}

	/// <summary>
	/// Represents the payload of the message.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// The id of the message to tell which
		/// AcquireDelegatedToken message triggered this message.
		/// </summary>
		[Log("Identifier of the message to tell which AcquireDelegatedToken message triggered this message", DataTag.SystemMetadata, typeof(Guid))]
		[JsonPropertyName("id")]
		public string? MessageId { get; set; }

		/// <summary>
		/// The access token granted by the user.
		/// </summary>
		[JsonPropertyName("accessToken")]
		public string? AccessToken { get; set; }

		/// <summary>
		/// The identification token granted by the user.
		/// </summary>
		[JsonPropertyName("idToken")]
		public string? IdToken { get; set; }
	}
}
