/*
 * Carries a web-app request to connect OneDrive: an optional account id and login hint plus the
 * scopes to request. Scopes travel in JSON, while logging gets them as one joined string.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when an OneDrive integration was requested.
/// </summary>
[Event("A request to connect to OneDrive integration", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Integration] Connect to OneDrive")]
public class ConnectToOneDrive : MessageFromWebApp
{
	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	[JsonConstructor]
	private ConnectToOneDrive()
	{
	}

	/// <summary>
	/// The scopes sequence is stored as given, not copied, so a lazy sequence is enumerated again
	/// each time RequestedScopes is read.
	/// </summary>
	public ConnectToOneDrive(string? accountId, string? loginHint, IEnumerable<string> scopes)
	{
		Payload = new MessagePayload
		{
			AccountId = accountId,
			LoginHint = loginHint,
			Scopes = scopes,
		};
	}

	/// <summary>
	/// Represents the message payload.
	/// </summary>
	public class MessagePayload
	{
		[JsonPropertyName("accountId")]
		public string? AccountId { get; set; }

		[JsonPropertyName("loginHint")]
		public string? LoginHint { get; set; }

		/// <summary>
		/// The requested scopes/claims.
		/// </summary>
		[Log("The requested scopes/claims.")]
		[JsonIgnore]
		public string? RequestedScopes => string.Join(", ", Scopes);

		/// <summary>
		/// Empty by default, so a payload created without setting Scopes logs RequestedScopes as an
		/// empty string; ["a", "b"] logs as "a, b".
		/// </summary>
		[JsonPropertyName("scopes")]
		public IEnumerable<string> Scopes { get; set; } = [];
	}
}
