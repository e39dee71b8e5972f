#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the app-update page and the step it shows; without a step it starts with the pending
/// update step.
/// </summary>
public class AppUpdateRouteKey : IPageRouteKey
{
    public IComponentRouteKey<AppUpdateRouteKey> Child { get; }

    public AppUpdateRouteKey() : this(new AppUpdatePendingRouteKey())
    {
    }

    public AppUpdateRouteKey(IComponentRouteKey<AppUpdateRouteKey> child)
    {
        Child = child;
    }
}
