/*
 * A FileInfo restricted to full, non-network paths, with the file name derived from the path.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Serializers;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

[JsonDiscriminator("Local File Info")]
public class LocalFileInfo : FileInfo, IFileSystemOpenable, ISerializable
{
    [JsonPropertyName("name")]
    public string Name
    {
        get
        {
            return System.IO.Path.GetFileName(this.Path);
        }
    }

    /// <summary>
    /// Repeats the checks that CreateOrFail routes on, so constructing this type directly with a
    /// relative, UNC, device or invalid-character path throws ArgumentException.
    /// </summary>
    public LocalFileInfo(string path) : base(path)
    {
        if (Path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
        {
            throw new ArgumentException("Path contains invalid characters", nameof(path));
        }

        if (!IsFullPath(base.Path))
        {
            throw new ArgumentException("Path is not a full path", nameof(path));
        }

        if (IsUncOrDevicePath(base.Path))
        {
            throw new ArgumentException("Path is not a local path", nameof(path));
        }
    }

    #region Constructors
    
    /// <summary>
    /// The name argument is ignored because Name is always computed from Path.
    /// </summary>
    [JsonConstructor]
    private LocalFileInfo(string path, string name) : this(path)
    {
        // noop
    }

    #endregion
}
