#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the app-update page and the step it shows; without a step it starts by checking for an
/// update.
/// </summary>
public class AppUpdateRouteKey : IPageRouteKey
{
    public IComponentRouteKey<AppUpdateRouteKey> Child { get; }

    public AppUpdateRouteKey() : this(new AppUpdateCheckerRouteKey())
    {
    }

    public AppUpdateRouteKey(IComponentRouteKey<AppUpdateRouteKey> child)
    {
        Child = child;
    }
}
