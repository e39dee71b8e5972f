/*
 * Recognizes the open protocol URI and collects every file parameter as a path to open, with the
 * query's referrer.
 */
using Dornenor.Entities;

namespace Dornenor.Activations.Protocol.OpenProtocol;

/// <summary>
/// "ms-dornenor:open?file=…&amp;file=…" opens the files.
/// </summary>
public static class OpenProtocol
{
    public static bool TryMatch(Uri uri, out OpenProtocolResult? result)
    {
        result = null;
        // GetValues yields null when no file key exists, and the pattern also needs at least one
        // value; each repeated file key adds one path.
        if (!ProtocolUri.TryMatch(uri, "open", out var query) || query.GetValues("file") is not { Length: > 0 } files)
        {
            return false;
        }

        result = new OpenProtocolResult(files, Referrer.Create(query));
        return true;
    }
}

public class OpenProtocolResult(IEnumerable<string> files, Referrer? referrer)
{
    public IEnumerable<string> Files { get; } = files;

    public Referrer? Referrer { get; } = referrer;
}
