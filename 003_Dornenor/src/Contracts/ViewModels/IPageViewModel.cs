using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.Contracts.ViewModels;

/// <summary>
/// The view model of a page.
/// </summary>
public interface IPageViewModel : INavigatableViewModel
{
    IPageRouteKey RouteKey { get; }
}
