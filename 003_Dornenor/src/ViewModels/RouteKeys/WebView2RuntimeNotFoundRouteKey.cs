/*
 * Memberless class implementing IPageRouteKey; it holds no fields, so only its type sets it apart.
 */
#nullable enable
using System.Runtime.CompilerServices;
using Dornenor.Contracts.ViewModels.RouteKeys;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Dornenor.ViewModels.RouteKeys;

public class WebView2RuntimeNotFoundRouteKey : IPageRouteKey
{
}
