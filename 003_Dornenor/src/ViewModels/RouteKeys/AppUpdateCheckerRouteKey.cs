#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the first step of the AppUpdateRouteKey route, which checks for an update.
/// </summary>
public class AppUpdateCheckerRouteKey : IComponentRouteKey<AppUpdateRouteKey>
{
}
