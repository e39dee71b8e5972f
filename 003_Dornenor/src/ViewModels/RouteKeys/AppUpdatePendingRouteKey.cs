#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the step that offers a pending update, under the AppUpdateRouteKey route.
/// </summary>
public class AppUpdatePendingRouteKey : IComponentRouteKey<AppUpdateRouteKey>
{
}
