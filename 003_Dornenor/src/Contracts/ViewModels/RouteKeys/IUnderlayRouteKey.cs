namespace Dornenor.Contracts.ViewModels.RouteKeys;

/// <summary>
/// A route shown as the underlay, beneath the page.
/// </summary>
public interface IUnderlayRouteKey : IRouteKey
{
}
