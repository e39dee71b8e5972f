/*
 * Recognizes the launch protocol URI and turns its uri parameter into an absolute address inside
 * the consumer web app, with the query's referrer.
 */
using Dornenor.Config;
using Dornenor.Entities;

namespace Dornenor.Activations.Protocol.LaunchProtocol;

/// <summary>
/// "ms-dornenor:launch?uri=/create" opens that path of the consumer web app.
/// </summary>
public static class LaunchProtocol
{
    public static bool TryMatch(Uri uri, out LaunchProtocolResult? result)
    {
        result = null;
        // The parameter is resolved against ConsumerAppUrl, with "/" when absent, so "/create"
        // becomes that host's /create; an absolute URI to another host resolves to that host and
        // fails the authority check, which also compares the port.
        if (!ProtocolUri.TryMatch(uri, "launch", out var query)
            || !Uri.TryCreate(AppConfiguration.ConsumerAppUrl, query.Get("uri") ?? "/", out var target)
            || target.Authority != AppConfiguration.ConsumerAppUrl.Authority)
        {
            return false;
        }

        result = new LaunchProtocolResult(target, Referrer.Create(query));
        return true;
    }
}

public class LaunchProtocolResult(Uri uri, Referrer? referrer)
{
    public Uri Uri { get; } = uri;

    public Referrer? Referrer { get; } = referrer;
}
