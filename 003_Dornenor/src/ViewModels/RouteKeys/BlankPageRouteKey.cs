#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the blank page, shown when no other page is.
/// </summary>
public class BlankPageRouteKey : IPageRouteKey
{
}
