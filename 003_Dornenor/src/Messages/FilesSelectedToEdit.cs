using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Entities;
using FileInfo = Dornenor.Entities.FileInfo;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when files are selected to be edited in Dornenor.
/// </summary>
[Event("When files were selected to edit with Dornenor", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Project] Files Selected to Edit")]
public class FilesSelectedToEdit : MessageToWebApp, ILaunchSource, IInternalDispatchable
{
	/// <summary>
	/// The info of the referrer activating the app through open/edit with.
	/// </summary>
	[Log("The info of the referrer activating the app through open/edit with.")]
	[JsonPropertyName("referrer")]
	public Referrer? Referrer { get; private set; }

	/// <summary>
	/// The payload of the message.
	/// </summary>
	[Log("The payload of the message.")]
	[JsonPropertyName("payload")]
	public MessagePayload? Payload { get; set; }

	/// <summary>
	/// Used only when deserializing; Referrer and Payload stay null here.
	/// </summary>
	[JsonConstructor]
	private FilesSelectedToEdit()
	{
	}

	/// <summary>
	/// The file list is stored as given and not copied, so a lazy enumerable is evaluated again on
	/// each read.
	/// </summary>
	public FilesSelectedToEdit(IEnumerable<FileInfo> fileInfos, Referrer? referrer = null)
	{
		Payload = new MessagePayload
		{
			FileInfos = fileInfos,
		};
		// Null when not launched through open-with from a known referrer.
		Referrer = referrer;
	}

	/// <inheritdoc/>
	public ILaunchInfo ToLaunchInfo()
	{
		// A null referrer gives null launcher and run id, but the source is always "open_with".
		return new LaunchInfo(
			method: "open_with",
			referrer: Referrer?.Alias,
			correlationId: Referrer?.CorrelationId);
	}

	/// <summary>
	/// The payload of the message.
	/// </summary>
	public class MessagePayload
	{
		/// <summary>
		/// Describes the selected files.
		/// </summary>
		[JsonPropertyName("fileInfos")]
		public IEnumerable<FileInfo> FileInfos { get; set; } = default!;

		/// <summary>
		/// The number of selected files.
		/// </summary>
		[Log("The number of selected files.")]
		[JsonIgnore]
		private int FileInfosCount => FileInfos.Count();
	}
}
