using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Shown when WebView2 could not start on the web app; Retry launches the web app again.
    /// </summary>
    [Route(typeof(WebView2InitFailedRouteKey), InstanceType.Transient)]
    public class WebView2InitFailedViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : FailureMessageViewModel<WebView2InitFailedRouteKey>(dispatcher, lifecycleLogger, windowService, "WebView2InitFailed")
    {
        protected override IPageRouteKey RetryRouteKey => new AppInitRouteKey(new MainAppLauncherRouteKey());
    }
}
