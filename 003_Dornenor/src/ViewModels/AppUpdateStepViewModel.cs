/*
 * Shared base for the update steps. It derives button and text visibility from the abstract
 * properties. ForceUpdate compares the configured minimum version with the running app version.
 * Proceed, CloseApp and SkipUpdate are the common exits. It also keeps an UpdateInfo record in
 * user settings: ShouldCheckForUpdate and ShouldUpdate read that record, while CheckForUpdate
 * registers outcome handlers, dispatches CheckUpdate and rewrites the record once a reply arrives.
 * Dispose drops any check handlers that are still registered, and does this only once.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.RouteKeys;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Represents the base view model for an app update step <see cref="IAppUpdateComponentViewModel"/>.
    /// </summary>
    public abstract class AppUpdateStepViewModel : NavigatableViewModel, IAppUpdateComponentViewModel
    {
        /// <summary>
        /// Days added to UtcNow when an update is skipped. A skip recorded now stays in force for
        /// 30 days.
        /// </summary>
        private const double UpdateIgnorePeriod = 30;

        /// <summary>
        /// Days until the next check after an update was not found or the check failed.
        /// </summary>
        private const double UpdateCheckPeriod = 1;

        /// <summary>
        /// Set by Dispose so that later calls return early.
        /// </summary>
        private bool Disposed;

        /// <summary>
        /// Holds the Actions returned when the update-check handlers were registered. The list also
        /// serves as its own lock object.
        /// </summary>
        private List<Action> CheckUpdateActions { get; } = [];

        /// <inheritdoc/>
        public abstract string? Title { get; }

        /// <inheritdoc/>
        public bool IsTitleVisible => !string.IsNullOrEmpty(Title);

        /// <inheritdoc/>
        public abstract string? Description { get; }

        /// <inheritdoc/>
        public bool IsDescriptionVisible => !string.IsNullOrEmpty(Description);

        /// <inheritdoc/>
        public abstract bool IsProgressBarVisible { get; }

        /// <inheritdoc/>
        public abstract string? ProgressBarAriaLabel { get; }

        /// <inheritdoc/>
        public abstract string? PrimaryButtonText { get; }

        /// <inheritdoc/>
        public bool IsPrimaryButtonVisible => (!string.IsNullOrEmpty(PrimaryButtonText) && PrimaryCommand != null);

        /// <inheritdoc/>
        public abstract ICommand? PrimaryCommand { get; }

        /// <inheritdoc/>
        public abstract string? SecondaryButtonText { get; }

        /// <inheritdoc/>
        public bool IsSecondaryButtonVisible => (!string.IsNullOrEmpty(SecondaryButtonText) && SecondaryCommand != null);

        /// <inheritdoc/>
        public abstract ICommand? SecondaryCommand { get; }

        /// <summary>
        /// ForceUpdate reads this on every get. A MinVersion left at default never forces an
        /// update; otherwise an update is forced only when MinVersion compares greater than the
        /// running AppVersion.
        /// </summary>
        private ECSConfiguration ECSConfiguration { get; }

        /// <summary>
        /// Gets a value indicating whether the update is force updated.
        /// </summary>
        public bool ForceUpdate => ECSConfiguration.MinVersion == default ? false : ECSConfiguration.MinVersion.CompareTo(AppConfiguration.AppVersion) > 0;

        /// <inheritdoc/>
        public abstract bool Prepare(object key, object? state);

        /// <summary>
        /// Returns false only when a record exists for the running version and has not expired. The
        /// record is missing on first run, belongs to another version after the app has changed,
        /// and expires at the UtcNow-based dates the setters below write.
        /// </summary>
        protected static bool ShouldCheckForUpdate(UpdateInfo? updateInfo)
        {
            if (updateInfo == null)
            {
                return true;
            }

            if (AppConfiguration.AppVersion.CompareTo(updateInfo.Version) != 0)
            {
                return true;
            }

            if (updateInfo.Expiry < DateTime.UtcNow)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if an update should be updated.
        /// </summary>
        /// <param name="updateInfo">The update info.</param>
        /// <returns>Whether the app should update.</returns>
        protected static bool ShouldUpdate(UpdateInfo? updateInfo)
        {
            // No record means no known update.
            if (updateInfo == null)
            {
                return false;
            }

            // A record written under another app version is treated as stale and says nothing
            // about this one.
            if (AppConfiguration.AppVersion.CompareTo(updateInfo.Version) != 0)
            {
                return false;
            }

            // For example, SetUpdateDetected stores true and SetUpdateIgnored stores false.
            return updateInfo.UpdateAvailable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUpdateStepViewModel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher <see cref="IScopedDispatcher"/>.</param>
        /// <param name="ecsConfiguration">The ECS Configuration <see cref="ECSConfiguration"/>.</param>
        /// <param name="lifecycleLogger">The app lifecycle logger <see cref="AppLifecycleLogger"/>.</param>
        /// <param name="windowService">The window service <see cref="WindowService"/>.</param>
        protected AppUpdateStepViewModel(IScopedDispatcher dispatcher, ECSConfiguration ecsConfiguration, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
            // Kept for ForceUpdate.
            ECSConfiguration = ecsConfiguration;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
            // Repeated Dispose calls end here once Disposed is set.
            if (Disposed)
            {
                return;
            }

            // Handlers are dropped only on the managed path.
            if (cleanManagedResources)
            {
                UnsubscribeCheckUpdateActions();
            }

            // Set on both paths, so a later managed Dispose leaves the handlers in place.
            Disposed = true;
        }

        /// <inheritdoc/>
        public override bool Prepare(object key)
        {
            // Steps are prepared only through the two-argument Prepare, which AppUpdateViewModel
            // calls with its retry state.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Proceed to launch the app.
        /// </summary>
        protected async void Proceed()
        {
            // Continues to app start-up. Because the method is async void, callers carry on
            // without waiting for the navigation.
            await Dispatcher.Dispatch(new NavigateToPage(new AppInitRouteKey())).ConfigureAwait(false);
        }

        /// <summary>
        /// Close the app.
        /// </summary>
        protected async void CloseApp()
        {
            // The CloseApplication message is dispatched without waiting for the caller.
            await Dispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
        }

        /// <summary>
        /// Mark the update as ignored.
        /// </summary>
        protected void SkipUpdate()
        {
            // The skip is recorded before navigating, so the saved record is already in place when
            // start-up runs.
            SetUpdateIgnored();
            Proceed();
        }

        /// <summary>
        /// Mark the update as ignored.
        /// </summary>
        protected static void SetUpdateIgnored()
        {
            // The record holds the current version, no update available, and an expiry 30 days
            // ahead. Until then, ShouldUpdate returns false and ShouldCheckForUpdate returns
            // false.
            var updateInfo = new UpdateInfo(AppConfiguration.AppVersion, false, DateTime.UtcNow.AddDays(UpdateIgnorePeriod));
            // Saving into UserSettings lets the record outlive this view model.
            UserSettings.Values.UpdateInfo = updateInfo;
        }

        /// <summary>
        /// Check for update if needed.
        /// </summary>
        /// <param name="updateInfo">The update info.</param>
        protected async void CheckForUpdate(UpdateInfo? updateInfo)
        {
            // A current, unexpired record means no check is dispatched and no handlers are
            // registered.
            if (!ShouldCheckForUpdate(updateInfo))
            {
                return;
            }

            // Handlers are registered before CheckUpdate is dispatched, so an immediate reply is
            // caught.
            lock (CheckUpdateActions)
            {
                CheckUpdateActions.Add(Dispatcher.Register<UpdateDetected>((message, dispatcher) =>
                {
                    SetUpdateDetected();
                }));
                CheckUpdateActions.Add(Dispatcher.Register<UpdateNotFound>((message, dispatcher) =>
                {
                    SetUpdateNotFound();
                }));
                // A failed check is recorded the same way as no update found, so the next check
                // waits one check period.
                CheckUpdateActions.Add(Dispatcher.Register<CheckUpdateFailed>((message, dispatcher) =>
                {
                    SetUpdateNotFound();
                }));
            }

            await Dispatcher.Dispatch(new CheckUpdate()).ConfigureAwait(false);
        }

        /// <summary>
        /// Invokes each stored Action and then clears the list. The first reply therefore removes
        /// all three handlers, and later replies are not handled.
        /// </summary>
        private void UnsubscribeCheckUpdateActions()
        {
            lock (CheckUpdateActions)
            {
                foreach (var action in CheckUpdateActions)
                {
                    action();
                }

                CheckUpdateActions.Clear();
            }
        }

        private void SetUpdateDetected()
        {
            // Unsubscribing first means no later check reply can overwrite the record written
            // here.
            UnsubscribeCheckUpdateActions();

            // The expiry is in the far future, so ShouldCheckForUpdate stays false for this
            // version while ShouldUpdate returns true. Only a change of app version triggers a new
            // check.
            var updateInfo = new UpdateInfo(AppConfiguration.AppVersion, true, new DateTime(9999, 12, 31));
            UserSettings.Values.UpdateInfo = updateInfo;
        }

        private void SetUpdateNotFound()
        {
            UnsubscribeCheckUpdateActions();

            // For example, a check at 10:00 UTC with nothing found is skipped by
            // ShouldCheckForUpdate until 10:00 UTC the next day.
            var updateInfo = new UpdateInfo(AppConfiguration.AppVersion, false, DateTime.UtcNow.AddDays(UpdateCheckPeriod));
            UserSettings.Values.UpdateInfo = updateInfo;
        }
    }
}
