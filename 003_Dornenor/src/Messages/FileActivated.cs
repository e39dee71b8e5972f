using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Entities;
using FileInfo = Dornenor.Entities.FileInfo;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Windows.Storage;
using FileAttributes = Windows.Storage.FileAttributes;

namespace Dornenor.Messages;

/// <summary>
/// Logs when the app was activated by files.
/// </summary>
[Event("When the app was activated by files", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Activation] File Activated")]
public class FileActivated : Activated
{
	/// <summary>
	/// The method how Dornenor should deal with the selected files.
	/// </summary>
	[Log("The method how Dornenor should deal with the selected files.")]
	[JsonPropertyName("verb")]
	public string Verb { get; private set; } = default!;

	/// <summary>
	/// Describes the selected files.
	/// </summary>
	[JsonPropertyName("fileInfos")]
	public IEnumerable<FileInfo> FileInfos { get; private set; } = default!;

	/// <summary>
	/// The number of selected files.
	/// </summary>
	[Log("The number of selected files.")]
	[JsonIgnore]
	private int FileInfosCount => FileInfos.Count();

	/// <summary>
	/// The info of the referrer activating the app through files.
	/// </summary>
	[Log("The info of the referrer activating the app through files.")]
	[JsonPropertyName("referrer")]
	public Referrer Referrer { get; private set; } = default!;

	/// <summary>
	/// Stores the files as given; a null referrer is forced past the non-nullable type, so Referrer
	/// may still be null.
	/// </summary>
	public FileActivated(string verb, IEnumerable<FileInfo> fileInfos, Referrer? referrer = null)
	{
		Verb = verb;
		FileInfos = fileInfos;
		Referrer = referrer!;
	}

	/// <summary>
	/// Directories are dropped and items that FileInfo.Create rejects are skipped, so two items
	/// with one folder yield at most one entry.
	/// </summary>
	public FileActivated(string verb, IReadOnlyList<IStorageItem> fileInfos, Referrer? referrer = null)
	{
		Verb = verb;
		FileInfos = fileInfos
			.Where(fileInfo => !fileInfo.Attributes.HasFlag(FileAttributes.Directory))
			.Select(fileInfo => FileInfo.Create(fileInfo.Path))
			.Where(fileInfo => fileInfo is not null)
			.ToArray()!;
		// Referrer may be null despite its non-nullable type.
		Referrer = referrer!;
	}

	/// <summary>
	/// Initialize a new instance of FileActivated message.
	/// Only for JSON deserialization use.
	/// </summary>
	[JsonConstructor]
	private FileActivated()
	{
	}

	/// <summary>
	/// Equal verb, paths and order give equal hashes, e.g. "file_activated|open|C:\a.mp4" for one
	/// file.
	/// </summary>
	public override string ToHash()
	{
		// Referrer is left out, so the same files from different referrers hash alike.
		string text = "file_activated|" + Verb;
		// Casting each FileInfo to IOpenable relies on FileInfo implementing it; the paths keep
		// their order.
		foreach (IOpenable file in FileInfos)
		{
			// Each path is joined with "|", so a path holding "|" could collide with two paths.
			text += "|" + file.Path;
		}
		// An empty file list hashes just the prefix and verb.
		return ComputeHash(text);
	}
}
