#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the step shown when an update failed, under the AppUpdateRouteKey route.
/// </summary>
public class AppUpdateFailedRouteKey : IComponentRouteKey<AppUpdateRouteKey>
{
}
