using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The first app-update step: a known or forced update goes to the pending step; when a check
    /// is due, the Store is asked while this step shows, otherwise the app goes on to launch.
    /// </summary>
    [Route(typeof(AppUpdateCheckerRouteKey), InstanceType.Transient)]
    public class AppUpdateCheckerViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : AppUpdateStepViewModel(dispatcher, ecsConfiguration, lifecycleLogger, windowService)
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
        public override string? SecondaryButtonText => default;

        /// <inheritdoc/>
        public override ICommand? SecondaryCommand => default;

        private static ResourceMap ResourceMap => ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppUpdateChecker");

        /// <inheritdoc/>
        protected sealed override bool Interactable => false;

        private List<Action> AnswerActions { get; } = [];

        /// <inheritdoc/>
        public override bool Prepare(object key, object? state)
        {
            var updateInfo = UserSettings.Values.UpdateInfo;
            if (ForceUpdate || ShouldUpdate(updateInfo))
            {
                ShowPendingUpdate();
                return false;
            }

            if (!ShouldCheckForUpdate(updateInfo))
            {
                Proceed();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base class stores the answer; this step only moves on with it.
        /// </summary>
        public override void Initialize()
        {
            lock (AnswerActions)
            {
                AnswerActions.Add(Dispatcher.Register<UpdateDetected>((_, _) => ShowPendingUpdate()));
                AnswerActions.Add(Dispatcher.Register<UpdateNotFound>((_, _) => Proceed()));
                AnswerActions.Add(Dispatcher.Register<CheckUpdateFailed>((_, _) => Proceed()));
            }

            CheckForUpdate(UserSettings.Values.UpdateInfo);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
            // Clearing the list makes a second Dispose unsubscribe nothing.
            if (cleanManagedResources)
            {
                lock (AnswerActions)
                {
                    AnswerActions.ForEach(unsubscribe => unsubscribe());
                    AnswerActions.Clear();
                }
            }

            base.Dispose(cleanManagedResources);
        }

        private async void ShowPendingUpdate()
        {
            await Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey(new AppUpdatePendingRouteKey()))).ConfigureAwait(false);
        }
    }
}
