#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the step shown when no update retries are left, under the AppUpdateRouteKey route.
/// </summary>
public class AppUpdateRetryExhaustedRouteKey : IComponentRouteKey<AppUpdateRouteKey>
{
}
