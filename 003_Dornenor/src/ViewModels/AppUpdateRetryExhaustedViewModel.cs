/*
 * The last update step, shown once retries are used up. It sends the user to the Microsoft Store
 * downloads-and-updates page. Prepare checks the state the parent page passes in and only accepts
 * when it is an AppUpdateRetryState reporting exhaustion. Without such a state it sends the user
 * on to app start-up; if retries remain, it redirects to the failed step. The secondary button
 * closes the app when ForceUpdate holds, and otherwise skips the update.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.ViewModels.States;
using Windows.ApplicationModel.Resources.Core;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model of <see cref="AppUpdateRetryExhaustedView"/>.
    /// </summary>
    [Route(typeof(AppUpdateRetryExhaustedRouteKey), InstanceType.Transient)]
    public class AppUpdateRetryExhaustedViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : AppUpdateStepViewModel(dispatcher, ecsConfiguration, lifecycleLogger, windowService)
    {
        // MSFT store library link
        private const string MicrosoftStoreLibraryLink = "ms-windows-store://downloadsandupdates";

        // MSFT store package family name
        private const string MicrosoftStorePFN = "Microsoft.WindowsStore_8wekyb3d8bbwe";

        /// <inheritdoc/>
        public override string? Title => ResourceMap.GetValue("Title").ValueAsString;

        /// <inheritdoc/>
        public override string? Description => ResourceMap.GetValue("Description").ValueAsString;

        /// <summary>
        /// Gets the first instruction line.
        /// </summary>
        public string? InstructionsLine1 => ResourceMap.GetValue("InstructionsLine1").ValueAsString;

        /// <summary>
        /// Gets the second instruction line.
        /// </summary>
        public string? InstructionsLine2 => ResourceMap.GetValue("InstructionsLine2").ValueAsString;

        /// <inheritdoc/>
        public override bool IsProgressBarVisible => false;

        /// <inheritdoc/>
        public override string? ProgressBarAriaLabel => default;

        /// <inheritdoc/>
        public override string? PrimaryButtonText => ResourceMap.GetValue("GoToStore").ValueAsString;

        /// <inheritdoc/>
        public override ICommand PrimaryCommand => new RelayCommand(LaunchStore);

        /// <inheritdoc/>
        public override string? SecondaryButtonText => ForceUpdate ? ResourceMap.GetValue("Close").ValueAsString : ResourceMap.GetValue("Cancel").ValueAsString;

        /// <inheritdoc/>
        public override ICommand? SecondaryCommand => ForceUpdate ? new RelayCommand(CloseApp) : new RelayCommand(SkipUpdate);

        /// <inheritdoc/>
        protected sealed override bool Interactable => true;

        /// <summary>
        /// Strings come from the AppUpdateRetryExhausted subtree and are looked up again on each
        /// get.
        /// </summary>
        private ResourceMap ResourceMap { get; } = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppUpdateRetryExhausted");

        /// <inheritdoc/>
        public override void Initialize()
        {
        }

        /// <inheritdoc/>
        public override bool Prepare(object key, object? state)
        {
            // AppUpdateViewModel passes its own AppUpdateRetryState here. Any other state,
            // including null, takes the first branch.
            if (state is not AppUpdateRetryState retryState)
            {
                // Proceed is async void, so navigation to app start-up begins while false is
                // returned. The parent then disposes this refused instance.
                Proceed();
                return false;
            }
            else if (!retryState.IsUpdateRetryExhausted)
            {
                // The dispatch is not awaited, so Prepare returns false at once while navigation
                // to the failed step goes on.
                Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdateFailedRouteKey()))).ConfigureAwait(false);
                return false;
            }

            // Reached only when the retry state reports exhaustion.
            return true;
        }

        private async void LaunchStore()
        {
            // LaunchUri carries both the Store link and the Store package family name.
            await Dispatcher.Dispatch(new LaunchUri(MicrosoftStoreLibraryLink, MicrosoftStorePFN)).ConfigureAwait(false);
        }
    }
}
