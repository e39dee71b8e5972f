/*
 * Offers to install a pending update. The primary button navigates the update page to the
 * in-progress step. The secondary button closes the app when ForceUpdate holds; otherwise it
 * records the update as ignored and continues to app start-up. The step accepts any Prepare call
 * and does nothing when initialized.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Windows.ApplicationModel.Resources.Core;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model of <see cref="AppUpdatePendingView"/>.
    /// </summary>
    [Route(typeof(AppUpdatePendingRouteKey), InstanceType.Transient)]
    public class AppUpdatePendingViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : AppUpdateStepViewModel(dispatcher, ecsConfiguration, lifecycleLogger, windowService)
    {
        /// <inheritdoc/>
        public override string Title => ResourceMap.GetValue("Title").ValueAsString;

        /// <inheritdoc/>
        public override string? Description => default;

        /// <inheritdoc/>
        public override bool IsProgressBarVisible => false;

        /// <inheritdoc/>
        public override string? ProgressBarAriaLabel => default;

        /// <inheritdoc/>
        public override string PrimaryButtonText => ResourceMap.GetValue("UpdateAndRestart").ValueAsString;

        /// <inheritdoc/>
        public override ICommand PrimaryCommand => new RelayCommand(ProceedToInstallUpdate);

        /// <inheritdoc/>
        public override string? SecondaryButtonText => ForceUpdate ? ResourceMap.GetValue("Close").ValueAsString : ResourceMap.GetValue("Cancel").ValueAsString;

        /// <inheritdoc/>
        public override ICommand? SecondaryCommand => ForceUpdate ? new RelayCommand(CloseApp) : new RelayCommand(SkipUpdate);

        /// <summary>
        /// Strings come from the AppUpdatePending subtree and are looked up again on each property
        /// get.
        /// </summary>
        private ResourceMap ResourceMap { get; } = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppUpdatePending");

        /// <inheritdoc/>
        protected sealed override bool Interactable => true;

        /// <inheritdoc/>
        public override void Initialize()
        {
        }

        /// <inheritdoc/>
        public override bool Prepare(object key, object? state)
        {
            // No state is needed to show this step, so Prepare always accepts.
            return true;
        }

        /// <summary>
        /// The dispatch nests the in-progress key inside AppUpdateRouteKey, so AppUpdateViewModel
        /// prepares that step as its new child.
        /// </summary>
        private async void ProceedToInstallUpdate()
        {
            await Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdateInProgressRouteKey()))).ConfigureAwait(false);
        }
    }
}
