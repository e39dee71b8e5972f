#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the sign-out page.
/// </summary>
public class SignOutRouteKey : IPageRouteKey
{
}
