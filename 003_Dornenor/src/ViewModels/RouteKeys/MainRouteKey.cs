#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Entities;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the main underlay, which hosts the web app for the signed-in user.
/// </summary>
public abstract class MainRouteKey : IUnderlayRouteKey
{
    public User User { get; }

    protected MainRouteKey(User user)
    {
        User = user;
    }
}
