#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the bootstrap page, which refreshes the session and the feature flags.
/// </summary>
public class BootstrapRouteKey : IPageRouteKey
{
}
