#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Empty marker naming the blank underlay, shown when no other underlay is.
/// </summary>
public class BlankUnderlayRouteKey : IUnderlayRouteKey
{
}
