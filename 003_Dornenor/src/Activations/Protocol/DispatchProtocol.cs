/*
 * Recognizes the dispatch protocol URI and returns its message text together with a referrer built
 * from the same query.
 */
using Dornenor.Entities;

namespace Dornenor.Activations.Protocol.DispatchProtocol;

/// <summary>
/// "ms-dornenor:dispatch?message={json}" hands a message to the app.
/// </summary>
public static class DispatchProtocol
{
    public static bool TryMatch(Uri uri, out DispatchProtocolResult? result)
    {
        result = null;
        // A URI with the right scheme and action but a missing or empty message parameter is no
        // match, and the result stays null.
        if (!ProtocolUri.TryMatch(uri, "dispatch", out var query) || string.IsNullOrEmpty(query.Get("message")))
        {
            return false;
        }

        result = new DispatchProtocolResult(query.Get("message")!, Referrer.Create(query, "message"));
        return true;
    }
}

public class DispatchProtocolResult(string message, Referrer? referrer)
{
    public string Message { get; } = message;

    public Referrer? Referrer { get; } = referrer;
}
