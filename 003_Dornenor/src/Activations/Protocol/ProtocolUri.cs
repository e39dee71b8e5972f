using System.Collections.Specialized;
using Dornenor.Config;
using Dornenor.Utils;

namespace Dornenor.Activations.Protocol;

/// <summary>
/// The app's protocol URIs name their action as the path, for example
/// "ms-dornenor:open?file=C:\a.mp4&amp;utm_source=photos".
/// </summary>
public static class ProtocolUri
{
    /// <summary>
    /// True when the URI has one of the app's schemes and the given action as its path; the query
    /// is then handed back.
    /// </summary>
    public static bool TryMatch(Uri uri, string action, out NameValueCollection query)
    {
        query = new NameValueCollection();
        if (uri is null || !AppConfiguration.AppProtocols.Any(protocol => protocol.Scheme == uri.Scheme)
            || !string.Equals(uri.AbsolutePath.Trim('/'), action, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        query = uri.Query.FromQueryString();
        return true;
    }
}
