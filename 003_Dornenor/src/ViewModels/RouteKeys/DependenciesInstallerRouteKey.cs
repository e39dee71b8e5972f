/*
 * Empty IComponentRouteKey implementation tied to AppInitRouteKey; it has no members, so only its
 * type tells it apart.
 */
#nullable enable
using System.Runtime.CompilerServices;
using Dornenor.Contracts.ViewModels.RouteKeys;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Dornenor.ViewModels.RouteKeys;

public class DependenciesInstallerRouteKey : IComponentRouteKey<AppInitRouteKey>
{
}
