/*
 * Declares a member-less route key implementing IComponentRouteKey of AppInitRouteKey.
 */
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

public class AutoSignInRouteKey : IComponentRouteKey<AppInitRouteKey>;
