/*
 * Recognizes the new-video protocol URI; only its scheme and action decide the match, and the
 * query supplies just the referrer.
 */
using Dornenor.Entities;

namespace Dornenor.Activations.Protocol.NewVideoProtocol;

/// <summary>
/// "ms-dornenor:new-video" starts a new video project.
/// </summary>
public static class NewVideoProtocol
{
    public static bool TryMatch(Uri uri, out NewVideoProtocolResult? result)
    {
        result = null;
        // Any query parameters are accepted here; nothing beyond the action is required.
        if (!ProtocolUri.TryMatch(uri, "new-video", out var query))
        {
            return false;
        }

        result = new NewVideoProtocolResult(Referrer.Create(query));
        return true;
    }
}

public class NewVideoProtocolResult(Referrer? referrer)
{
    public Referrer? Referrer { get; } = referrer;
}
