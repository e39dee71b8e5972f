/*
 * Runs the install step of the update flow. Initialize calls Install, which registers handlers on
 * the dispatcher for each install outcome and then dispatches InstallUpdate. UpdateInstalled or
 * UpdateNotFound leads on to app start-up, UpdateCancelled goes back to the pending step, and
 * InstallUpdateFailed goes to the failed step. The secondary button runs Cancel, which drops those
 * handlers, registers its own pair and dispatches CancelUpdate. Every Register call returns an
 * Action, and the two lists keep these until the Unsubscribe methods invoke and clear them, either
 * when an outcome arrives or in Dispose.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Windows.ApplicationModel.Resources.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model of <see cref="AppUpdateInProgressView"/>.
    /// </summary>
    [Route(typeof(AppUpdateInProgressRouteKey), InstanceType.Transient)]
    public class AppUpdateInProgressViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : AppUpdateStepViewModel(dispatcher, ecsConfiguration, lifecycleLogger, windowService)
    {
        /// <inheritdoc/>
        public override string Title => ResourceMap.GetValue("Title").ValueAsString;

        /// <inheritdoc/>
        public override string? Description => default;

        /// <inheritdoc/>
        public override bool IsProgressBarVisible => true;

        /// <inheritdoc/>
        public override string ProgressBarAriaLabel => ResourceMap.GetValue("ProgressBarAriaLabel").ValueAsString;

        /// <inheritdoc/>
        public override string? PrimaryButtonText => default;

        /// <inheritdoc/>
        public override ICommand? PrimaryCommand => default;

        /// <inheritdoc/>
        public override string? SecondaryButtonText => ForceUpdate ? ResourceMap.GetValue("Close").ValueAsString : ResourceMap.GetValue("Cancel").ValueAsString;

        /// <inheritdoc/>
        public override ICommand? SecondaryCommand => new RelayCommand(Cancel);

        /// <summary>
        /// Strings come from the AppUpdateInProgress subtree, and the text properties look them up
        /// again on each get.
        /// </summary>
        private ResourceMap ResourceMap { get; } = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppUpdateInProgress");

        /// <inheritdoc/>
        protected sealed override bool Interactable => false;

        /// <summary>
        /// Holds the Actions returned when the install-outcome handlers were registered. The list
        /// also serves as the lock object for its own changes.
        /// </summary>
        private List<Action> InstallUpdateActions { get; } = [];

        /// <summary>
        /// Holds the Actions for the two cancel-outcome handlers that Cancel registers, and serves
        /// as their lock object.
        /// </summary>
        private List<Action> CancelUpdateActions { get; } = [];

        /// <inheritdoc/>
        public override void Initialize()
        {
            // The task is discarded, so Initialize returns before the install finishes. Its
            // outcome arrives only through the handlers that Install registers.
            _ = Install().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override bool Prepare(object key, object? state)
        {
            // This step needs nothing from the key or state, so it accepts any navigation.
            return true;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
            // With cleanManagedResources true, the base call drops the update-check handlers, and
            // the lines below drop this step's own.
            base.Dispose(cleanManagedResources);

            // When the flag is false, both handler lists are left as they are.
            if (!cleanManagedResources)
            {
                return;
            }

            UnsubscribeInstallUpdateActions();
            UnsubscribeCancelUpdateActions();
        }

        /// <summary>
        /// The handlers are registered before CancelUpdate is dispatched, so a reply sent back
        /// straight away is not missed. From here on they alone answer the install's outcome, and
        /// a second press replaces them.
        /// </summary>
        private async void Cancel()
        {
            // Dropping the install handlers first keeps their UpdateCancelled handler, which
            // navigates to the pending step, from also answering the cancel.
            UnsubscribeInstallUpdateActions();
            lock (CancelUpdateActions)
            {
                // A C# lock can be entered again by the thread that holds it, so this call can
                // take the same lock without blocking.
                UnsubscribeCancelUpdateActions();
                CancelUpdateActions.Add(Dispatcher.Register<UpdateCancelled>((message, dispatcher) =>
                {
                    // A forced update cannot be skipped, so when the cancel ends, the app closes.
                    if (ForceUpdate)
                    {
                        CloseApp();
                        return;
                    }

                    // Otherwise the update is recorded as ignored for the ignore period and
                    // start-up continues.
                    SetUpdateIgnored();
                    Proceed();
                }));
                // If the cancel itself fails, the result is the same as a successful cancel: close
                // when forced, skip otherwise.
                CancelUpdateActions.Add(Dispatcher.Register<CancelUpdateFailed>((message, dispatcher) =>
                {
                    if (ForceUpdate)
                    {
                        CloseApp();
                        return;
                    }

                    SetUpdateIgnored();
                    Proceed();
                }));
            }

            // The dispatch happens after the lock is released.
            await Dispatcher.Dispatch(new CancelUpdate()).ConfigureAwait(false);
        }

        private async Task Install()
        {
            // All five handlers are registered before InstallUpdate is dispatched, so a reply sent
            // at once is not missed.
            lock (InstallUpdateActions)
            {
                InstallUpdateActions.Add(Dispatcher.Register<UpdateNotFound>((message, dispatcher) =>
                {
                    OnInstallCompleted();
                }));
                InstallUpdateActions.Add(Dispatcher.Register<UpdateInstalled>((message, dispatcher) =>
                {
                    OnInstallCompleted();
                }));
                InstallUpdateActions.Add(Dispatcher.Register<UpdateCancelled>((message, dispatcher) =>
                {
                    OnInstallCanceled(dispatcher);
                }));

                InstallUpdateActions.Add(Dispatcher.Register<InstallUpdateFailed>((message, dispatcher) =>
                {
                    OnInstallFailed(dispatcher);
                }));

                // Progress messages are received but ignored. The subscription exists only to be
                // unsubscribed along with the others.
                InstallUpdateActions.Add(Dispatcher.Register<UpdateProgressChanged>((message, dispatcher) =>
                {
                }));
            }

            await Dispatcher.Dispatch(new InstallUpdate()).ConfigureAwait(false);
        }

        /// <summary>
        /// Both an installed update and an UpdateNotFound reply end here.
        /// </summary>
        private void OnInstallCompleted()
        {
            UnsubscribeInstallUpdateActions();

            Proceed();
        }

        /// <summary>
        /// Cancel removes this handler before it dispatches, so this path runs only when
        /// UpdateCancelled arrives without Cancel having been pressed here.
        /// </summary>
        private async void OnInstallCanceled(IScopedDispatcher dispatcher)
        {
            UnsubscribeInstallUpdateActions();

            // The pending step is nested inside AppUpdateRouteKey, so the parent update page
            // switches steps rather than the whole page changing.
            await dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdatePendingRouteKey()))).ConfigureAwait(false);
        }

        private async void OnInstallFailed(IScopedDispatcher dispatcher)
        {
            UnsubscribeInstallUpdateActions();

            await dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdateFailedRouteKey()))).ConfigureAwait(false);
        }

        /// <summary>
        /// Invokes each stored Action and then clears the list, so a second call finds nothing to
        /// do.
        /// </summary>
        private void UnsubscribeInstallUpdateActions()
        {
            lock (InstallUpdateActions)
            {
                foreach (var action in InstallUpdateActions)
                {
                    action();
                }

                InstallUpdateActions.Clear();
            }
        }

        private void UnsubscribeCancelUpdateActions()
        {
            lock (CancelUpdateActions)
            {
                foreach (var action in CancelUpdateActions)
                {
                    action();
                }

                CancelUpdateActions.Clear();
            }
        }
    }
}
