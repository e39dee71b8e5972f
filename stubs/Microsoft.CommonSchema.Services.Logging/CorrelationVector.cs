// Stand-in for the common schema logging library's correlation vector, which no registry serves;
// written from the app's call: Parse reads and checks a vector and ToString writes it back.
using System.Text.RegularExpressions;

namespace Microsoft.CommonSchema.Services.Logging;

/// <summary>
/// A base of 16 or 22 base64 characters followed by one or more ".N" extensions, for example
/// "tul4NUsfs9Cl7mOf.1.2", at most 63 characters (128 for a 22-character base).
/// </summary>
public sealed partial class CorrelationVector
{
    private readonly string value;

    private CorrelationVector(string value)
    {
        this.value = value;
    }

    public static CorrelationVector Parse(string correlationVector)
    {
        ArgumentNullException.ThrowIfNull(correlationVector);

        var match = Shape().Match(correlationVector);
        var maxLength = match.Groups["base"].Length == 16 ? 63 : 128;
        if (!match.Success || correlationVector.Length > maxLength
            || match.Groups["extension"].Captures.Any(extension => !uint.TryParse(extension.Value, out _)))
        {
            throw new ArgumentException($"'{correlationVector}' is not a correlation vector.", nameof(correlationVector));
        }

        return new CorrelationVector(correlationVector);
    }

    public override string ToString() => value;

    [GeneratedRegex(@"^(?<base>[A-Za-z0-9+/]{16}|[A-Za-z0-9+/]{22})(\.(?<extension>[0-9]+))+$")]
    private static partial Regex Shape();
}
