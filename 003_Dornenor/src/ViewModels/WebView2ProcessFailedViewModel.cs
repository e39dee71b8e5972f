using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Shown when the WebView2 process failed and the web app was unmounted; Retry launches it
    /// again.
    /// </summary>
    [Route(typeof(WebView2ProcessFailedRouteKey), InstanceType.Transient)]
    public class WebView2ProcessFailedViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : FailureMessageViewModel<WebView2ProcessFailedRouteKey>(dispatcher, lifecycleLogger, windowService, "WebView2ProcessFailed")
    {
        protected override IPageRouteKey RetryRouteKey => new AppInitRouteKey(new MainAppLauncherRouteKey());
    }
}
