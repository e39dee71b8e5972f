/*
 * A FileInfo restricted to full paths that begin with a double backslash, with the file name
 * derived from the path.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Serializers;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

[JsonDiscriminator("Network File Info")]
public class NetworkFileInfo : FileInfo, IFileSystemOpenable, ISerializable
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
    /// Direct construction with a relative path, a path with invalid characters, or a path without
    /// the leading "\\" throws ArgumentException.
    /// </summary>
    public NetworkFileInfo(string path) : base(path)
    {
        if (Path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
        {
            throw new ArgumentException("Path contains invalid characters", nameof(path));
        }

        if (!IsFullPath(base.Path))
        {
            throw new ArgumentException("Path is not a full path", nameof(path));
        }

        if (!IsUncOrDevicePath(base.Path))
        {
            throw new ArgumentException("Path is not a UNC or device path", nameof(path));
        }
    }

    #region Constructors

    /// <summary>
    /// The name argument is ignored because Name is always computed from Path.
    /// </summary>
    [JsonConstructor]
    private NetworkFileInfo(string path, string name) : this(path)
    {
        // noop
    }

    #endregion
}
