/*
 * Base for activation messages. Each subclass builds a seed string, and ComputeHash reduces it to
 * a fixed-length key.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Serializers;

namespace Dornenor.Messages;

public abstract class Activated : Message, IInternalDispatchable
{
    public abstract string ToHash();

    /// <summary>
    /// Returns the SHA-256 of the UTF-8 seed as lowercase hex. That is 32 bytes and 64 characters;
    /// for example, a byte of 0x0A becomes "0a".
    /// </summary>
    protected static string ComputeHash(string seed)
    {
        var hashedBytes = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        var sBuilder = new StringBuilder();
        foreach (var hashedByte in hashedBytes)
        {
            sBuilder.Append(hashedByte.ToString("x2", CultureInfo.InvariantCulture));
        }
        return sBuilder.ToString();
    }
}
