namespace Dornenor.Contracts.ViewModels.RouteKeys;

/// <summary>
/// A step shown inside the page of the route TParent.
/// </summary>
public interface IComponentRouteKey<TParent>
{
}
