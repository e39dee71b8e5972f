/*
 * Hosts the commercial web app in WebView2. It fetches a delegated token for the user's SharePoint
 * host and posts that token, together with serialized app info, as a form body in the navigation
 * request. LoadWebApp registers three one-shot handlers keyed by a fresh message id, dispatches
 * the token request, and waits until one handler completes a shared promise. On success the page
 * loads; on cancel or failure the user is signed out and the result is false. After the web app
 * has loaded, navigations back to its address are cancelled and replayed through the same token
 * flow with a new timestamp query value. After launch it reads the SharePoint page's environment
 * settings into the current user, refreshes remote configuration, and then either shows an outage
 * page or marks the app ready.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Web;
using Microsoft.Web.WebView2.Core;
using Windows.Storage.Streams;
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
    [Route(typeof(CommercialMainRouteKey), InstanceType.Transient)]
    public class CommercialMainViewModel(
        Serializer serializer,
        Logger logger,
        IScopedDispatcher dispatcher,
        WebView2Service webView2Service,
        WindowService windowService,
        DornenorWindowsAppInfo dornenorWindowsAppInfo,
        ECSService ecsService,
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
        false)
    {
        /// <summary>
        /// POST is used because the token travels in the request body rather than in the URL.
        /// </summary>
        protected override string NavigationMethod => "POST";

        private ECSService ECSService { get; } = ecsService;

        /// <summary>
        /// Holds the unsubscribe delegates for the token-reply handlers registered by LoadWebApp.
        /// Every access to the list is guarded by a lock.
        /// </summary>
        private List<Action> InlineActions { get; } = [];

        protected sealed override bool Interactable => false;

        protected override void Dispose(bool cleanManagedResources)
        {
            base.Dispose(cleanManagedResources);

            if (!cleanManagedResources)
            {
                return;
            }

            UnsubscribeAll();
        }

        protected override async Task<bool> LoadWebApp(Uri uri)
        {
            // RunContinuationsAsynchronously keeps the code awaiting the promise from running
            // inside the message handler that completes it.
            var promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The id ties replies to this request, so the comparisons below ignore replies meant
            // for other token requests.
            var messageId = Guid.NewGuid().ToString();

            lock (InlineActions)
            {
                InlineActions.Add(Dispatcher.Register<DelegatedTokenAcquired>(async (message, dispatcher) =>
                {
                    if (!string.Equals(message.Payload.MessageId, messageId, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    // Once any matching reply arrives, all three handlers are removed together, so
                    // later replies for the same id go unhandled.
                    UnsubscribeAll();
                    await this.LoadCommercialWebAppWithPostRequest(message.Payload.AccessToken, uri).ConfigureAwait(false);
                    // TrySetResult is used so that only the first completion counts; any later
                    // call returns false instead of throwing.
                    promise.TrySetResult(true);
                }));

                InlineActions.Add(Dispatcher.Register<AcquireDelegatedTokenCanceled>(async (message, dispatcher) =>
                {
                    if (!string.Equals(message.Payload.MessageId, messageId, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    UnsubscribeAll();
                    await dispatcher.Dispatch(new SignOut(false)).ConfigureAwait(false);

                    promise.TrySetResult(false);
                }));

                InlineActions.Add(Dispatcher.Register<AcquireDelegatedTokenFailed>(async (message, dispatcher) =>
                {
                    if (!string.Equals(message.Payload.MessageId, messageId, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    UnsubscribeAll();
                    await dispatcher.Dispatch(new SignOut(false)).ConfigureAwait(false);

                    promise.TrySetResult(false);
                }));
            }

            // The scope requested below is this root address followed by "/.default".
            var sharepointRootUri = $"https://{MainRouteKey.User.SharePointHostname}";

            await Dispatcher.Dispatch(new AcquireDelegatedToken(messageId, [$"{sharepointRootUri}/.default"], new Dictionary<string, string>
            {
                { "resource", "" },
            })).ConfigureAwait(false);

            // The method does not finish until a matching reply arrives, and nothing here imposes
            // a time limit.
            return await promise.Task.ConfigureAwait(false);
        }

        private async Task LoadCommercialWebAppWithPostRequest(string accessToken, Uri uri)
        {
            // Write the request body into an in-memory stream.
            using var stream = new InMemoryRandomAccessStream();
            using var writer = new DataWriter(stream.GetOutputStreamAt(0));

            writer.UnicodeEncoding = UnicodeEncoding.Utf8;
            writer.WriteString(this.BuildPostBody(accessToken));

            // StoreAsync commits the buffered string to the stream before the flush. The using
            // declarations dispose the writer and the stream only when this method returns, which
            // is after the navigation has been issued.
            await writer.StoreAsync();
            await writer.FlushAsync();

            // Set its position back to the beginning.
            stream.Seek(0);

            // Create the web resource request and navigate to it on the UI thread.
            await WindowService.InvokeAsync(() =>
            {
                // The CoreWebView2 objects are used only inside the callback that
                // WindowService.InvokeAsync runs. The header string ends with CRLF and declares
                // the body as form-encoded.
                var request = WebView2.CoreWebView2.Environment.CreateWebResourceRequest(
                    uri.ToString(),
                    NavigationMethod,
                    stream,
                    "Content-Type:application/x-www-form-urlencoded\r\n");
                WebView2.CoreWebView2.NavigateWithWebResourceRequest(request);
            }).ConfigureAwait(false);
        }

        protected override void HandleNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var targetUri = new UriBuilder(e.Uri);
            // Only navigations that land on the web app's own address while the status is Loaded
            // are intercepted. Everything else, including the first load, proceeds normally.
            if (Status != WebAppStatus.Loaded || !this.IsWebAppUrl(targetUri.Uri))
            {
                return;
            }

            // Report that a reload of the web app was triggered.
            Dispatcher.Dispatch(new WebAppReloadTriggered(e.IsUserInitiated, e.IsRedirected)).ConfigureAwait(false);
            var collection = HttpUtility.ParseQueryString(targetUri.Query);
            // Set replaces any earlier timestamp, so repeated reloads keep a single timestamp
            // parameter whose value follows the current clock ticks.
            collection.Set("timestamp", DateTime.Now.Ticks.ToString(CultureInfo.CurrentCulture));

            targetUri.Query = collection.ToString();

            // The original navigation is cancelled, and the reload runs as an unawaited task that
            // fetches a new token and posts again.
            e.Cancel = true;
            _ = this.Reload(targetUri.Uri);
        }

        protected override async Task CheckPostLaunchCondition()
        {
            // Right after the sign-in, to get hold the SPO environment.
            await this.UpdateCurrentUserWithSPOEnvironments().ConfigureAwait(false);

            // Invalidate the ECS cache in case the environment option has been changed.
            await ECSService.Refresh(5000).ConfigureAwait(false);

            // When the refreshed configuration disables the commercial variant, the outage page is
            // shown, the underlay is removed, and ReadyToLaunch is left unset.
            if (ECSConfiguration.DisableCommercial)
            {
                await Dispatcher.Dispatch(new NavigateToPage(new WebAppOutageRouteKey(ViewModels.RouteKeys.Variant.Commercial))).ConfigureAwait(false);
                await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
                return;
            }

            ReadyToLaunch = true;
            await AttemptToEmitMainAppLaunchedSignal().ConfigureAwait(false);
        }

        private async Task UpdateCurrentUserWithSPOEnvironments()
        {
            string rawSPOECSConfiguration;

            try
            {
                // The script reads the flighting configuration from the page context. Because of
                // the optional chaining, it yields null when _spPageContextInfo is missing.
                rawSPOECSConfiguration = await WebView2Service.ExecuteScriptAsync("window._spPageContextInfo?.OfficeMediaFlightingConfiguration").ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                // These three exception types are treated as signs that the WebView2 control has
                // been disposed, and the current user is left unchanged.
                await Dispatcher.Dispatch(new DisposedWebView2Detected(ex)).ConfigureAwait(false);
                return;
            }

            string clientRolloutEnvironment = null;
            string cloud = null;

            Dictionary<string, object> parsedSPOECSConfiguration;
            try
            {
                parsedSPOECSConfiguration = Serializer.Deserialize<Dictionary<string, object>>(rawSPOECSConfiguration);
            }
            catch (System.Text.Json.JsonException ex)
            {
                Logger.Log(ex);
                return;
            }

            // A script result of JSON null deserializes to null, and in that case the current user
            // is not replaced.
            if (parsedSPOECSConfiguration == null)
            {
                return;
            }

            // A missing key leaves its value null. The new User is built from the route key's user
            // plus these two values.
            if (parsedSPOECSConfiguration.TryGetValue("ClientRolloutEnvironment", out var spoClientRollout))
            {
                clientRolloutEnvironment = spoClientRollout?.ToString();
            }

            if (parsedSPOECSConfiguration.TryGetValue("Cloud", out var spoCloud))
            {
                cloud = spoCloud?.ToString();
            }

            var user = new User(
                MainRouteKey.User,
                clientRolloutEnvironment,
                cloud);

            // The user is stored in settings before SPOEnvironmentLoaded is dispatched, so
            // listeners of that message read the updated user.
            UserSettings.Values.CurrentUser = user;

            await Dispatcher.Dispatch(new SPOEnvironmentLoaded()).ConfigureAwait(false);
        }

        private bool IsWebAppUrl(Uri targetUri)
        {
            var input = this.StripUriParams(targetUri);
            var webAppTarget = this.StripUriParams(WebAppUrl);

            // Only the scheme, host, port and parent path are compared. For example,
            // "/app/index.html?x=1" and "/app/other.html" on the same host count as the same web
            // app.
            return input == webAppTarget;
        }

        private async Task<bool> Reload(Uri uri)
        {
            // Setting the status to Loading stops HandleNavigationStarting from intercepting
            // navigations until the status becomes Loaded again.
            Status = WebAppStatus.Loading;
            var result = await LoadWebApp(uri).ConfigureAwait(false);
            // WebAppReloaded is dispatched whether the load succeeded or not.
            await Dispatcher.Dispatch(new WebAppReloaded()).ConfigureAwait(false);
            return result;
        }

        private void UnsubscribeAll()
        {
            lock (InlineActions)
            {
                foreach (var unsubscribe in InlineActions)
                {
                    unsubscribe();
                }

                InlineActions.Clear();
            }
        }

        private string BuildPostBody(string accessToken)
        {
            // Only the app info is URL-encoded; the token is inserted as given. Result looks like
            // "access_token=T&dornenorWindowsNativeApp=%7B...%7D".
            return new[] { ("access_token", accessToken), ("dornenorWindowsNativeApp", HttpUtility.UrlEncode(Serializer.Serialize(DornenorWindowsAppInfo))) }
                .Select(x => $"{x.Item1}={x.Item2}")
                .Aggregate((x, y) => x + '&' + y);
        }

        /// <summary>
        /// UriBuilder drops the query and the fragment, and the step below keeps only the directory
        /// part of the path.
        /// </summary>
        private Uri StripUriParams(Uri uri)
        {
            var output = new UriBuilder(uri)
            {
                Query = null,
                Fragment = null,
            };

            // The path is cut to its parent directory; e.g. "/app/index.html" becomes "/app".
            var idx = uri.AbsolutePath.LastIndexOf('/');
            // For a root path of "/", idx is 0, so the path becomes empty.
            if (idx >= 0)
            {
                output.Path = uri.AbsolutePath.Substring(0, idx);
            }

            return output.Uri;
        }
    }
}
