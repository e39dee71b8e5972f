/*
 * Hosts the web app inside a WebView2 control and bridges it to the app's message dispatcher.
 * InitializeCommand stores the control and calls Initialize, which creates a CoreWebView2
 * environment in the app's local data folder and retries once on unexpected errors. When the core
 * reports it is ready, LoadDornenorWebAppCommand configures it, injects the native-app global
 * object, grants camera and microphone to the web app's origin, hooks page events and hands the
 * URL to the subclass's LoadWebApp. Messages the page posts arrive through DispatchMessageCommand
 * and are origin-checked and deserialized before dispatch. The window is restored only after both
 * ReadyToLaunch and a WebAppInitialized message, and Dispose unhooks everything and closes the
 * control.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Serializers;
using Dornenor.Services;
using Dornenor.ViewModels.RouteKeys;
using Windows.Storage;
using Windows.System.Profile;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Dornenor.ViewModels
{
    public abstract partial class MainViewModel : NavigatableViewModel, IUnderlayViewModel
    {
        /// <summary>
        /// Bound size values; RestoreWindow sets both to NaN, which XAML treats as automatic
        /// sizing.
        /// </summary>
        [ObservableProperty]
        private double width;
        [ObservableProperty]
        private double height;

        /// <summary>
        /// HRESULT matched against Exception.HResult in InitializeWebView2. The unchecked cast
        /// turns the unsigned hex literal into the negative int that HResult holds, so the equality
        /// test can succeed.
        /// </summary>
        private const int WEBVIEW2_INIT_TIMEOUT = unchecked((int)0x800705B4);

        /// <summary>
        /// Status moves forward only: Initialize sets Initializing, LoadDornenorWebApp sets
        /// Loading, and the first non-cancelled navigation completion sets Loaded.
        /// </summary>
        protected enum WebAppStatus
        {
            NotInitialized = 0,
            Initializing = 1,
            Loading = 2,
            Loaded = 3,
        }

        /// <summary>
        /// Not anchored at the start, so any path ending in a name like Recording_12_34.webm
        /// matches, while Recording_a.webm does not. IsRecordingFile also requires the video/webm
        /// MIME type.
        /// </summary>
        private static readonly Regex RECORDING_FILENAME = new(@"Recording_[0-9_]+\.webm$");
        /// <summary>
        /// Granted as Allow to the web app's origin on the WebView2 profile in LoadDornenorWebApp.
        /// </summary>
        private static readonly CoreWebView2PermissionKind[] REQUIRED_PERMISSIONS = [CoreWebView2PermissionKind.Camera, CoreWebView2PermissionKind.Microphone];

        protected WebAppStatus Status { get; set; }
        protected Serializer Serializer { get; }
        protected Logger Logger { get; }
        protected WebView2Service WebView2Service { get; }
        protected WebView2? WebView2 { get; set; }
        protected DornenorWindowsAppInfo DornenorWindowsAppInfo { get; }
        protected ECSConfiguration ECSConfiguration { get; }

        private WebAppDispatcher WebAppDispatcher { get; }

        /// <summary>
        /// Set by Prepare, which only ever stores a MainRouteKey, so the MainRouteKey cast is
        /// non-null once Prepare has succeeded.
        /// </summary>
        public IUnderlayRouteKey RouteKey { get; private set; }
        protected MainRouteKey MainRouteKey => RouteKey as MainRouteKey;
        protected Uri? WebAppUrl { get; private set; }

        /// <summary>
        /// Starts from the constructor argument. It is one of the two gates checked by
        /// AttemptToEmitMainAppLaunchedSignal, and subclasses may set it.
        /// </summary>
        protected bool ReadyToLaunch { get; set; }
        /// <summary>
        /// Second launch gate, set only when the WebAppInitialized message arrives.
        /// </summary>
        private bool WebAppInitialized { get; set; }

        /// <summary>
        /// Unsubscribe actions returned by Dispatcher.Register. Every access locks the list because
        /// registration and cleanup can run on different threads after ConfigureAwait(false).
        /// </summary>
        private List<Action> InlineActions { get; } = [];

        private static bool IsRecordingFile(string filename, string mimeType) => RECORDING_FILENAME.IsMatch(filename) && mimeType == "video/webm";
        /// <summary>
        /// Assigns the serialized app info to window.dornenorWindowsNativeApp. It is added as a
        /// document-created script so every new page gets it, and it is re-executed whenever the
        /// info changes.
        /// </summary>
        private string DornenorWindowGlobalObjectScript => "window.dornenorWindowsNativeApp=" + Serializer.Serialize(DornenorWindowsAppInfo);

        protected abstract string NavigationMethod { get; }

        /// <summary>
        /// Called at the end of LoadDornenorWebApp with WebAppUrl, after all handlers are attached.
        /// </summary>
        protected abstract Task<bool> LoadWebApp(Uri uri);
        /// <summary>
        /// Runs once, after the first DOMContentLoaded event.
        /// </summary>
        protected abstract Task CheckPostLaunchCondition();

        protected MainViewModel(Serializer serializer,
                                Logger logger,
                                IScopedDispatcher dispatcher,
                                WebView2Service webView2Service,
                                WindowService windowService,
                                DornenorWindowsAppInfo dornenorWindowsAppInfo,
                                ECSConfiguration ecsConfiguration,
                                AppLifecycleLogger lifecycleLogger,
                                WebAppDispatcher webAppDispatcher,
                                bool defaultReadyToLaunch) : base(dispatcher, lifecycleLogger, windowService)
        {
            Serializer = serializer;
            Logger = logger;
            WebView2Service = webView2Service;
            DornenorWindowsAppInfo = dornenorWindowsAppInfo;
            ECSConfiguration = ecsConfiguration;
            WebAppDispatcher = webAppDispatcher;
            ReadyToLaunch = defaultReadyToLaunch;
        }

        /// <summary>
        /// Throws for any key that is not a MainRouteKey. The key is stored even when the view is
        /// already past NotInitialized, but in that case false is returned and WebAppUrl is not
        /// rebuilt.
        /// </summary>
        public override bool Prepare(object key)
        {
            if (key is not MainRouteKey mainKey)
            {
                throw new NotImplementedException();
            }

            RouteKey = mainKey;

            if (Status != WebAppStatus.NotInitialized)
            {
                return false;
            }

            WebAppUrl = AppState.BuildWebAppUrl(MainRouteKey.User);

            return true;
        }

        public override async void Initialize()
        {
            // Guards against a second start and against running before InitializeCommand has
            // supplied the control.
            if (Status != WebAppStatus.NotInitialized || WebView2 is null)
            {
                return;
            }

            await Dispatcher.Dispatch(new WebView2InitializationStarted()).ConfigureAwait(false);

            // The returned unsubscribe action is kept so that HandleWebAppInitialized or Dispose
            // can remove the handler.
            lock (InlineActions)
            {
                InlineActions.Add(Dispatcher.Register<WebAppInitialized>((message, _) => HandleWebAppInitialized(message)));
            }

            Status = WebAppStatus.Initializing;

            await InitializeWebView2().ConfigureAwait(false);

            // These two handlers are attached only after WebView2 creation has been attempted, and
            // Dispose removes both.
            PlatformDiagnosticsAndUsageDataSettings.CollectionLevelChanged += DiagnosticLevelChanged;

            DornenorWindowsAppInfo.PropertyChanged += DornenorWindowsAppInfoChanged;
        }

        /// <summary>
        /// Runs on the UI thread through WindowService. The user data folder is the app's local
        /// folder, and a null browser folder selects the installed WebView2 runtime. With the
        /// default retry of 1, a generic error on the first attempt is logged and retried with 0,
        /// and a second error dispatches WebView2InitFailed. Timeout and disposal errors are
        /// reported at once and never retried.
        /// </summary>
        private async Task InitializeWebView2(int retry = 1)
        {
            try
            {
                await WindowService.InvokeAsync(async () =>
                {
                    Logger.Log("Creating CoreWebView2 environment");

                    var options = new CoreWebView2EnvironmentOptions
                    {
                        Language = AppConfiguration.AppLanguageCode,
                    };
                    var environment = await CoreWebView2Environment.CreateWithOptionsAsync(null, ApplicationData.Current.LocalFolder.Path, options);

                    Logger.Log("Initializing CoreWebView2");

                    await WebView2!.EnsureCoreWebView2Async(environment);
                }).ConfigureAwait(false);

                await Dispatcher.Dispatch(new WebView2Initialized()).ConfigureAwait(false);
            }
            catch (Exception e) when (e.HResult == WEBVIEW2_INIT_TIMEOUT)
            {
                await Dispatcher.Dispatch(new WebView2InitFailed(WebAppUrl!, e)).ConfigureAwait(false);
            }
            catch (Exception e) when (e is ObjectDisposedException or TaskCanceledException)
            {
                await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (retry > 0)
                {
                    Logger.Log(e);
                    await InitializeWebView2(retry - 1).ConfigureAwait(false);
                }
                else
                {
                    await Dispatcher.Dispatch(new WebView2InitFailed(WebAppUrl!, e)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Copies the system diagnostic level into the shared app info whenever the platform
        /// setting changes.
        /// </summary>
        private void DiagnosticLevelChanged(object sender, object e)
        {
            DornenorWindowsAppInfo.DiagnosticLevel = AppConfiguration.DiagnosticLevel;
        }

        /// <summary>
        /// Re-runs the global object script in the current page so it sees the updated app info.
        /// </summary>
        private async void DornenorWindowsAppInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            await RefreshDornenorWindowGlobalObject().ConfigureAwait(false);
        }

        /// <summary>
        /// Only the managed path does work. Dispatcher subscriptions and platform handlers are
        /// removed and the web app dispatcher is flushed before the control is touched. The
        /// CoreWebView2 handlers are detached only if the core was ever created.
        /// </summary>
        protected override async void Dispose(bool cleanManagedResources)
        {
            if (!cleanManagedResources)
            {
                return;
            }

            CleanUpSubscriptions();

            PlatformDiagnosticsAndUsageDataSettings.CollectionLevelChanged -= DiagnosticLevelChanged;
            DornenorWindowsAppInfo.PropertyChanged -= DornenorWindowsAppInfoChanged;

            WebAppDispatcher.Flush();

            if (WebView2 is null)
            {
                return;
            }

            try
            {
                await WindowService.InvokeAsync(() =>
                {
                    if (WebView2.CoreWebView2 is null)
                    {
                        return;
                    }

                    WebView2.CoreWebView2.ProcessFailed -= HandleProcessFailed;
                    WebView2.CoreWebView2.DownloadStarting -= HandleDownloadStarting;
                    WebView2.CoreWebView2.NavigationCompleted -= HandleNavigationCompleted;
                    WebView2.CoreWebView2.NavigationStarting -= HandleNavigationStarting;
                    WebView2.CoreWebView2.DOMContentLoaded -= HandleDOMContentLoaded;
                })
                .ConfigureAwait(false);

                // Closing the control ends the browser process for this view. The control is closed
                // on the UI thread, like every other use of it.
                await WindowService.InvokeAsync(() => WebView2.Close()).ConfigureAwait(false);
            }
            catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                // Failures from a control that is already gone are reported rather than rethrown.
                await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            }
        }

        protected async Task RefreshDornenorWindowGlobalObject()
        {
            try
            {
                // Runs through WebView2Service, which receives the control in LoadDornenorWebApp.
                await WebView2Service.ExecuteScriptAsync(DornenorWindowGlobalObjectScript).ConfigureAwait(false);
            }
            catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. CanExecute requires a non-null control, no control
        /// stored yet and NotInitialized, so the control is bound only once.
        /// </summary>
        public ICommand InitializeCommand =>
            new RelayCommand<WebView2>
            (
                webView2 =>
                {
                    WebView2 = webView2;

                    Initialize();
                },
                param => Status == WebAppStatus.NotInitialized && param != null && WebView2 == null
            );

        public ICommand DispatchMessageCommand =>
            new RelayCommand<CoreWebView2WebMessageReceivedEventArgs>
            (
                DispatchMessage,
                param => WebView2 != null && param != null
            );

        /// <summary>
        /// The event args carry an Exception when core creation failed, and that case is reported
        /// as WebView2InitFailed.
        /// </summary>
        public ICommand LoadDornenorWebAppCommand =>
            new RelayCommand<CoreWebView2InitializedEventArgs>
            (
                LoadDornenorWebApp,
                param => WebView2 != null
            );

        private async void LoadDornenorWebApp(CoreWebView2InitializedEventArgs? coreWebView2InitializedEventArgs)
        {
            try
            {
                if (coreWebView2InitializedEventArgs!.Exception != null)
                {
                    await Dispatcher.Dispatch(new WebView2InitFailed(WebAppUrl!, coreWebView2InitializedEventArgs.Exception)).ConfigureAwait(false);
                    return;
                }

                // Status becomes Loading only after a successful core initialization.
                Status = WebAppStatus.Loading;

                WebView2Service.SetWebView2(WebView2!);

                await Dispatcher.Dispatch(new WebView2Initialized()).ConfigureAwait(false);

                await WindowService.InvokeAsync(async () =>
                {
                    // Swipe navigation and the default context menus are turned off before any
                    // content loads.
                    WebView2!.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                    WebView2!.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

                    WebView2.AllowDrop = true;

                    // The script registration and both permission grants run together.
                    // GetLeftPart(Authority) cuts the URL down to scheme, host and port, so a URL
                    // with a path and query grants access to the whole origin.
                    // ConfigureAwait(true) keeps the rest of the lambda on the UI thread.
                    await Task.WhenAll
                    (
                        [
                            WebView2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(DornenorWindowGlobalObjectScript).AsTask(),
                            ..REQUIRED_PERMISSIONS.Select(p => WebView2!.CoreWebView2.Profile.SetPermissionStateAsync(
                                p,
                                WebAppUrl!.GetLeftPart(UriPartial.Authority),
                                CoreWebView2PermissionState.Allow).AsTask())
                        ]
                    ).ConfigureAwait(true);

                }).ConfigureAwait(false);

                await WindowService.InvokeAsync(() =>
                {
                    // Handlers are attached only after setup, and Dispose detaches the same five.
                    WebView2!.CoreWebView2.NavigationStarting += HandleNavigationStarting;
                    WebView2!.CoreWebView2.NavigationCompleted += HandleNavigationCompleted;

                    WebView2!.CoreWebView2.DownloadStarting += HandleDownloadStarting;
                    WebView2!.CoreWebView2.ProcessFailed += HandleProcessFailed;
                    WebView2!.CoreWebView2.DOMContentLoaded += HandleDOMContentLoaded;

                    if (AppConfiguration.OpenDevToolOnLaunch)
                    {
                        WebView2!.CoreWebView2.OpenDevToolsWindow();
                    }
                }).ConfigureAwait(false);

                // Order of signals: WebView2Ready, then the subclass navigation, then
                // WebAppNavigated.
                await Dispatcher.Dispatch(new WebView2Ready()).ConfigureAwait(false);

                await LoadWebApp(WebAppUrl!).ConfigureAwait(false);

                await Dispatcher.Dispatch(new WebAppNavigated()).ConfigureAwait(false);
            }
            catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// No-op hook that subclasses may override to inspect or cancel navigations.
        /// </summary>
        protected virtual void HandleNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e) { }

        /// <summary>
        /// Either gate may become true last, so this is called after each one changes. Nothing
        /// happens until both are true. Otherwise MainAppLaunched is dispatched and, after 200 ms,
        /// the window size is reset.
        /// </summary>
        protected async Task AttemptToEmitMainAppLaunchedSignal()
        {
            if (!ReadyToLaunch || !WebAppInitialized)
            {
                return;
            }

            await Dispatcher.Dispatch(new MainAppLaunched()).ConfigureAwait(false);

            await Task.Delay(200).ConfigureAwait(false);

            RestoreWindow();
        }

        private async void HandleDOMContentLoaded(object? sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            try
            {
                await WindowService.InvokeAsync(() =>
                {
                    // The handler removes itself, so only the first DOMContentLoaded triggers
                    // CheckPostLaunchCondition.
                    WebView2!.CoreWebView2.DOMContentLoaded -= HandleDOMContentLoaded;
                }).ConfigureAwait(false);

                await Dispatcher.Dispatch(new WebView2DOMLoaded()).ConfigureAwait(false);

                await CheckPostLaunchCondition().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                await Dispatcher.Dispatch(new DisposedWebView2Detected(ex)).ConfigureAwait(false);
            }
        }

        private async void HandleNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Cancelled navigations are ignored and do not move Status.
            if (e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled)
            {
                return;
            }

            // Only the first non-cancelled completion is acted on, because later ones find Status
            // already Loaded.
            if (Status == WebAppStatus.Loaded)
            {
                return;
            }

            Status = WebAppStatus.Loaded;

            if (e.IsSuccess)
            {
                await Dispatcher.Dispatch(new WebView2NavigationCompleted()).ConfigureAwait(false);
                return;
            }

            await Dispatcher.Dispatch(new WebView2NavigationFailed(e.WebErrorStatus, e.HttpStatusCode)).ConfigureAwait(false);

            IPageRouteKey routeKey;
            // A positive HTTP status means the server answered, which leads to the outage page for
            // the user's type variant. A status of zero means no response, which leads to the
            // network failure page that routes back through app init.
            if (e.HttpStatusCode > 0)
            {
                routeKey = new WebAppOutageRouteKey(MainRouteKey.User.Type.ToVariant());
            }
            else
            {
                routeKey = new NetworkConnectionFailedRouteKey(new AppInitRouteKey(new MainAppLauncherRouteKey()));
            }

            await Dispatcher.Dispatch(new NavigateToPage(routeKey)).ConfigureAwait(false);
            // The underlay is unmounted after navigation to the error page.
            await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
        }

        private void HandleDownloadStarting(object? sender, CoreWebView2DownloadStartingEventArgs e)
        {
            // Setting Handled to true hides the default download UI for recordings; the download
            // itself is not cancelled here.
            if (IsRecordingFile(e.ResultFilePath, e.DownloadOperation.MimeType))
            {
                e.Handled = true;
            }
        }

        private async void HandleProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Forwards the failure kind, reason, exit code and process description as a dispatcher
            // message.
            await Dispatcher.Dispatch(new WebView2ProcessFailed(e.ProcessFailedKind, e.Reason, e.ExitCode, e.ProcessDescription)).ConfigureAwait(false);
        }

        private async void DispatchMessage(CoreWebView2WebMessageReceivedEventArgs? e)
        {
            // Messages from any origin other than the web app's are rejected before the payload is
            // read.
            if (!ValidateMessageSource(e!.Source))
            {
                await Dispatcher.Dispatch(new ReceiveMessageFailed("Invalid source " + e.Source)).ConfigureAwait(false);
                return;
            }

            var json = e.TryGetWebMessageAsString();

            if (string.IsNullOrEmpty(json))
            {
                await Dispatcher.Dispatch(new ReceiveMessageFailed("Empty JSON")).ConfigureAwait(false);
                return;
            }

            try
            {
                // Deserialized as the IDispatchable base. Anything that is not a MessageFromWebApp
                // is dropped without an error message.
                var message = Serializer.Deserialize<IDispatchable>(json);

                if (message is not MessageFromWebApp)
                {
                    return;
                }

                await Dispatcher.Dispatch(message).ConfigureAwait(false);
            }
            // An unknown or missing "type" reads as IDispatchable itself, which cannot be made.
            catch (Exception exception) when (exception is JsonException or NotSupportedException)
            {
                await Dispatcher.Dispatch(new ReceiveMessageFailed(exception)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Compares scheme, host and port only. A different path on the same origin passes, while a
        /// different port fails. A missing URL or an unparsable source returns false.
        /// </summary>
        private bool ValidateMessageSource(string source)
        {
            try
            {
                if (WebAppUrl is null)
                {
                    return false;
                }

                var uri = new Uri(source);
                return uri.GetLeftPart(UriPartial.Authority) == WebAppUrl.GetLeftPart(UriPartial.Authority);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the second launch gate and removes the one-shot registration before trying to
        /// launch.
        /// </summary>
        private async Task HandleWebAppInitialized(WebAppInitialized initialized)
        {
            ArgumentNullException.ThrowIfNull(initialized);

            WebAppInitialized = true;

            CleanUpSubscriptions();

            await AttemptToEmitMainAppLaunchedSignal().ConfigureAwait(false);
        }

        private void RestoreWindow()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        /// <summary>
        /// Each action unsubscribes one handler. The list is then cleared, so a second call, for
        /// example from Dispose, finds it empty and does nothing.
        /// </summary>
        private void CleanUpSubscriptions()
        {
            lock (InlineActions)
            {
                foreach (var action in InlineActions)
                {
                    action();
                }

                InlineActions.Clear();
            }
        }
    }
}
