namespace Dornenor.Contracts.ViewModels.RouteKeys;

/// <summary>
/// Names a route of the router; a view model claims it with its Route attribute.
/// </summary>
public interface IRouteKey
{
}
