#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the network-failure page and the page its Retry goes back to.
/// </summary>
public class NetworkConnectionFailedRouteKey : IPageRouteKey
{
    public IPageRouteKey RetryRouteKey { get; }

    public NetworkConnectionFailedRouteKey(IPageRouteKey retryRouteKey)
    {
        RetryRouteKey = retryRouteKey;
    }
}
