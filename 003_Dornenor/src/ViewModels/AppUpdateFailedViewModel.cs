/*
 * An app-update step that counts failed updates through the page's AppUpdateRetryState. Prepare
 * refuses and moves on when no such state is passed or when its retries are used up. Otherwise it
 * keeps the state so Retry can raise the count before sending the page back to the in-progress
 * step. The secondary button closes the app when the update is forced and skips the update
 * otherwise.
 */
using CommunityToolkit.Mvvm.Input;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.ViewModels.States;
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Shown when an update failed: Retry counts the attempt and installs again, until the retries
    /// are exhausted and the retry-exhausted step takes over.
    /// </summary>
    [Route(typeof(AppUpdateFailedRouteKey), InstanceType.Transient)]
    public class AppUpdateFailedViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : AppUpdateStepViewModel(dispatcher, ecsConfiguration, lifecycleLogger, windowService)
    {
        /// <inheritdoc/>
        public override string Title => ResourceMap.GetValue("Title").ValueAsString;

        /// <inheritdoc/>
        public override string Description => ResourceMap.GetValue("Description").ValueAsString;

        /// <inheritdoc/>
        public override bool IsProgressBarVisible => false;

        /// <inheritdoc/>
        public override string? ProgressBarAriaLabel => default;

        /// <inheritdoc/>
        public override string PrimaryButtonText => ResourceMap.GetValue("Retry").ValueAsString;

        /// <inheritdoc/>
        public override ICommand PrimaryCommand => new RelayCommand(Retry);

        /// <inheritdoc/>
        public override string SecondaryButtonText => ForceUpdate ? ResourceMap.GetValue("Close").ValueAsString : ResourceMap.GetValue("Cancel").ValueAsString;

        /// <inheritdoc/>
        public override ICommand SecondaryCommand => ForceUpdate ? new RelayCommand(CloseApp) : new RelayCommand(SkipUpdate);

        private static ResourceMap ResourceMap => ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppUpdateFailed");

        /// <inheritdoc/>
        protected sealed override bool Interactable => true;

        /// <summary>
        /// Null until Prepare accepts; Retry then only navigates without counting.
        /// </summary>
        private AppUpdateRetryState? RetryState { get; set; }

        /// <inheritdoc/>
        public override void Initialize()
        {
        }

        /// <inheritdoc/>
        public override bool Prepare(object key, object? state)
        {
            // Without the page's retry state the update flow is left, as in the retry-exhausted
            // step.
            if (state is not AppUpdateRetryState retryState)
            {
                Proceed();
                return false;
            }

            // With MaxRetries 3, a state that comes back after three Retry calls has a count of 3,
            // which is exhausted, so the fourth failure shows the retry-exhausted step instead.
            if (retryState.IsUpdateRetryExhausted)
            {
                // The navigation is not awaited; Prepare refuses right after starting it.
                Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdateRetryExhaustedRouteKey()))).ConfigureAwait(false);
                return false;
            }

            // Only an accepted, unexhausted state is kept.
            RetryState = retryState;
            return true;
        }

        private async void Retry()
        {
            // Counted before navigating, so a later failure that brings the same state back sees
            // the new count.
            RetryState?.Retry();
            await Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdateInProgressRouteKey()))).ConfigureAwait(false);
        }
    }
}
