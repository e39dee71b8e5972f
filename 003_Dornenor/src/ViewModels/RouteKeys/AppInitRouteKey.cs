#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the app-init page and the step it shows; without a step it starts with the dependencies
/// installer.
/// </summary>
public class AppInitRouteKey : IPageRouteKey
{
    public IComponentRouteKey<AppInitRouteKey> Child { get; }

    public AppInitRouteKey() : this(new DependenciesInstallerRouteKey())
    {
    }

    public AppInitRouteKey(IComponentRouteKey<AppInitRouteKey> child)
    {
        Child = child;
    }
}
