#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the step that installs the update, under the AppUpdateRouteKey route.
/// </summary>
public class AppUpdateInProgressRouteKey : IComponentRouteKey<AppUpdateRouteKey>
{
}
