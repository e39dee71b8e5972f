#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the page shown when WebView2 failed to start on the target URI.
/// </summary>
public class WebView2InitFailedRouteKey : IPageRouteKey
{
    public Uri TargetUri { get; }

    public WebView2InitFailedRouteKey(Uri targetUri)
    {
        TargetUri = targetUri;
    }
}
