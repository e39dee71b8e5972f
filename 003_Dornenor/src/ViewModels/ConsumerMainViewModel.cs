/*
 * Hosts the consumer web app by setting the WebView2 source on the UI thread, as a plain GET
 * navigation with no token exchange. After launch it goes straight to emitting the launch signal,
 * with no environment lookup or configuration check.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Serializers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    [Route(typeof(ConsumerMainRouteKey), InstanceType.Transient)]
    public class ConsumerMainViewModel(
        Serializer serializer,
        Logger logger,
        IScopedDispatcher dispatcher,
        WebView2Service webView2Service,
        WindowService windowService,
        DornenorWindowsAppInfo dornenorWindowsAppInfo,
        ECSConfiguration ecsConfiguration,
        AppLifecycleLogger lifecycleLogger,
        WebAppDispatcher webAppDispatcher) : MainViewModel(
        serializer,
        logger,
        dispatcher,
        webView2Service,
        windowService,
        dornenorWindowsAppInfo,
        ecsConfiguration,
        lifecycleLogger,
        webAppDispatcher,
        true)
    {
        protected override string NavigationMethod => "GET";

        protected sealed override bool Interactable => false;

        protected override async Task CheckPostLaunchCondition()
        {
            await AttemptToEmitMainAppLaunchedSignal().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true as soon as the source is assigned; it does not wait for the page to finish
        /// loading.
        /// </summary>
        protected override async Task<bool> LoadWebApp(Uri uri)
        {
            await WindowService.InvokeAsync(() => WebView2.Source = uri).ConfigureAwait(false);
            return true;
        }
    }
}
