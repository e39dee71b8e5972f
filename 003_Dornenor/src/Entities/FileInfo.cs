/*
 * Represents a file path and chooses a more specific subtype from its shape. CreateOrFail trims
 * the path and returns a NetworkFileInfo for full paths starting with two backslashes, a
 * LocalFileInfo for other full paths, and a plain FileInfo for relative paths or paths with
 * invalid characters. Create wraps it and returns null instead of throwing. JSON serialization is
 * polymorphic on a "type" discriminator. Equality and hashing both compare the trimmed path
 * case-sensitively.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Serializers;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(FileInfo), "File Info")]
[JsonDerivedType(typeof(LocalFileInfo), "Local File Info")]
[JsonDerivedType(typeof(NetworkFileInfo), "Network File Info")]
[JsonDiscriminator("File Info")]
public class FileInfo : IOpenable, ISerializable
{
    #region Static

    /// <summary>
    /// Blank input throws ArgumentNullException. The checks run in order, so the subtype
    /// constructors never see a path their own checks would reject.
    /// </summary>
    public static FileInfo CreateOrFail(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentNullException(nameof(path));
        }

        path = path.Trim();

        if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
        {
            return new FileInfo(path);
        }

        if (!IsFullPath(path))
        {
            return new FileInfo(path);
        }

        if (IsUncOrDevicePath(path))
        {
            return new NetworkFileInfo(path);
        }

        return new LocalFileInfo(path);
    }

    /// <summary>
    /// ArgumentNullException derives from ArgumentException, so blank input also yields null.
    /// </summary>
    public static FileInfo? Create(string path)
    {
        try
        {
            return CreateOrFail(path);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Requires a rooted path that is more than its root. On Windows, "C:\" fails because root
    /// equals path, "\dir\a.txt" fails because its root "\" has length 1, and "C:\a.txt" passes
    /// with root length 3.
    /// </summary>
    protected static bool IsFullPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        if (!System.IO.Path.IsPathRooted(path))
        {
            return false;
        }

        var root = System.IO.Path.GetPathRoot(path);

        if (root == path)
        {
            return false;
        }

        return root.Length > 2; // e.g. "C:\"
    }

    protected static bool IsUncOrDevicePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Only the leading double backslash is checked, which covers both UNC paths and device
        // paths such as "\\?\".
        return path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Properties

    [JsonPropertyName("path")]
    public string Path { get; private set; }

    #endregion

    /// <summary>
    /// Throws for blank input and stores the trimmed path, so two paths differing only in
    /// surrounding whitespace are equal.
    /// </summary>
    public FileInfo(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentNullException(nameof(path));
        }

        Path = path.Trim();
    }

    #region IEquatable

    /// <summary>
    /// Two running hashes alternate over the characters: even indexes feed hash1 and odd indexes
    /// feed hash2. Both stop at the end or at a '\0'. For "ab", 'a' goes into hash1 and 'b' into
    /// hash2.
    /// </summary>
    public override int GetHashCode()
    {
        var hash1 = 5381;
        var hash2 = hash1;

        for (int i = 0; i < Path.Length && Path[i] != '\0'; i += 2)
        {
            hash1 = ((hash1 << 5) + hash1) ^ Path[i];

            if (i == Path.Length - 1 || Path[i + 1] == '\0')
            {
                break;
            }

            hash2 = ((hash2 << 5) + hash2) ^ Path[i + 1];
        }

        return hash1 + (hash2 * 1566083941);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not FileInfo fileInfo)
        {
            return false;
        }

        return Equals(fileInfo);
    }

    /// <summary>
    /// Ordinal comparison of the trimmed paths, matching the case-sensitive hash above.
    /// </summary>
    public bool Equals(FileInfo? other)
    {
        if (other is null)
        {
            return false;
        }

        try
        {
            return Path == other.Path;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Two nulls compare equal; a null and a non-null instance never do.
    /// </summary>
    public static bool operator ==(FileInfo? self, FileInfo? other)
    {
        if (self is null)
        {
            return other is null;
        }

        return self.Equals(other);
    }

    public static bool operator !=(FileInfo? self, FileInfo? other)
    {
        return !(self == other);
    }

    #endregion
}
