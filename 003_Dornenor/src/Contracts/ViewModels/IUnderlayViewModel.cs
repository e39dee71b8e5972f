using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.Contracts.ViewModels;

/// <summary>
/// The view model of an underlay.
/// </summary>
public interface IUnderlayViewModel : INavigatableViewModel
{
    IUnderlayRouteKey RouteKey { get; }
}
