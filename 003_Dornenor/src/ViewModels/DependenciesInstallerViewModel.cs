/*
 * Checks that a WebView2 runtime at or above the configured minimum version is installed, and runs
 * the bundled installer while showing progress text when it is not. Prepare skips the page and
 * goes to sign-in if a suitable runtime is already present, and refuses to show the page again
 * while an install is running. Initialize runs the install, then checks the runtime again in its
 * finally block. On success it records the installed version on PartAData's device entry and moves
 * to sign-in; otherwise it shows the runtime-not-found page.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources.Core;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    [Route(typeof(DependenciesInstallerRouteKey), InstanceType.Transient)]
    public class DependenciesInstallerViewModel : AppInitStepViewModel
    {
        private string description;

        /// <summary>
        /// The setter raises PropertyChanged only when the text actually changes, so the view
        /// updates once for each new message.
        /// </summary>
        public override string Description
        {
            get => description;

            protected set
            {
                if (value == description)
                {
                    return;
                }

                description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only while the install started by Initialize is running; Prepare reads it.
        /// </summary>
        private bool Installing;

        private Logger Logger { get; }

        private WebView2RuntimeService WebView2RuntimeService { get; }

        private ECSConfiguration ECSConfiguration { get; }

        private PartAData PartAData { get; }

        private ResourceMap ResourceMap { get; }

        protected sealed override bool Interactable => false;

        public DependenciesInstallerViewModel(
            Logger logger,
            IScopedDispatcher dispatcher,
            WebView2RuntimeService webView2RuntimeService,
            AppLifecycleLogger lifecycleLogger,
            ECSConfiguration ecsConfig,
            PartAData partAData,
            WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
            Logger = logger;
            WebView2RuntimeService = webView2RuntimeService;
            ECSConfiguration = ecsConfig;
            PartAData = partAData;

            ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/DependenciesInstaller");
        }

        public override bool Prepare(object key)
        {
            if (WebView2RuntimeService.IsWebView2RuntimeInstalled(ECSConfiguration.WebView2RuntimeMinimumVersion))
            {
                this.Proceed();
                return false;
            }
            // Returning false keeps a second navigation from starting another install while one is
            // already running.
            if (Installing)
            {
                return false;
            }

            return true;
        }

        public override async void Initialize()
        {
            try
            {
                Installing = true;
                await EnsureDependencies().ConfigureAwait(false);
            }
            catch (Win32Exception ex)
            {
                // We cancel the installation by pressing "Cancel" on the UAC prompt.
                Logger.Log(ex);
            }
            catch (Exception ex)
            {
                // Other errors are logged as well. The outcome depends on the check in the finally
                // block, not on whether an exception occurred.
                Logger.Log(ex);
            }
            finally
            {
                Installing = false;
                // Checking again, rather than trusting the install call, lets a cancelled or
                // failed install still proceed when a suitable runtime is already present.
                if (WebView2RuntimeService.IsWebView2RuntimeInstalled(ECSConfiguration.WebView2RuntimeMinimumVersion))
                {
                    var (installedRuntimeVersion, _) = WebView2RuntimeService.GetCurrentVersion();
                    PartAData.Device.SetWebView2RuntimeVersion(installedRuntimeVersion);
                    this.Proceed();
                }
                else
                {
                    await Dispatcher.Dispatch(new NavigateToPage(new WebView2RuntimeNotFoundRouteKey())).ConfigureAwait(false);
                }
            }
        }

        protected override void Dispose(bool cleanManagedResources)
        {
        }

        private async Task EnsureWebView2Runtime()
        {
            var runtimeMinimumVersion = ECSConfiguration.WebView2RuntimeMinimumVersion;
            // The installer is looked up in the Runtimes folder under the app's install location.
            var runtimeSetupFilePath = Path.Combine(AppConfiguration.InstalledFolder.Path, "Runtimes", "MicrosoftEdgeWebview2Setup.exe");
            await WebView2RuntimeService.EnsureWebView2RuntimeVersion(runtimeSetupFilePath, runtimeMinimumVersion).ConfigureAwait(false);
        }

        private async void Proceed()
        {
            await Dispatcher.Dispatch(new NavigateToPage(new SignInRouteKey())).ConfigureAwait(false);
        }

        private async Task EnsureDependencies()
        {
            this.Description = ResourceMap.GetValue("Installing").ValueAsString;

            // These delays keep each status message on screen for at least one second.
            await Task.Delay(1000).ConfigureAwait(false);
            await EnsureWebView2Runtime().ConfigureAwait(false);

            this.Description = ResourceMap.GetValue("Finishing").ValueAsString;
            await Task.Delay(1000).ConfigureAwait(false);
        }
    }
}
