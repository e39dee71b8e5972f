namespace Dornenor.Contracts.ViewModels.RouteKeys;

/// <summary>
/// A route shown as the page, over the underlay.
/// </summary>
public interface IPageRouteKey : IRouteKey
{
}
