/*
 * Keeps the feature-flag client pointed at the current user and reports when its flags are fresh.
 * Refresh runs under a lock shared by every instance. It compares a subject id with the last one
 * sent to the client; that id is built from app environment, version, device or user identity and
 * SharePoint environments. If the id differs or the snapshot has expired, it signs out, resends
 * query parameters and the subject, then waits for a matching configuration or a timeout. Client
 * changes flow through HandleConfigurationChanged into ECSConfiguration, a private event that
 * wakes waiting refreshes, and a FeatureFlagsRefreshed dispatch.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dornenor.Messages;
using Dornenor.Entities;
using Dornenor.Contracts.Entities;
using Dornenor.Utils;
using Dornenor.Config;
using EcsClient;

namespace Dornenor.Services
{
    public class ECSService : IDisposable
    {
        /// <summary>
        /// Anonymous users are keyed by device id and others by their own identifier, so signing in
        /// changes the subject on the same device. Missing SharePoint environments become empty
        /// fields, which keeps five fields and four separators. The result is Base64 of the UTF-8
        /// text, so it is never null.
        /// </summary>
        private static string GetSubjectId(User user)
        {
            var deviceId = AppConfiguration.DeviceId;

            if (user.Type != UserType.Anonymous)
            {
                deviceId = user.Identifier;
            }

            string[] subjectFields = [
                AppConfiguration.AppEnvironment.ToString(),
                AppConfiguration.AppVersion.ToString(),
                deviceId,
                user.SharePointRolloutEnvironment ?? string.Empty,
                user.SharePointCloudEnvironment ?? string.Empty
            ];

            var versionAndDevice = string.Join("|", subjectFields);
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(versionAndDevice));
        }

        /// <summary>
        /// Forwarded from the client on each access rather than cached here.
        /// </summary>
        public IEcsConfiguration ConfigurationSnapshot => ECSClient.ConfigurationSnapshot;

        private Client ECSClient { get; }
        private ECSConfiguration ECSConfiguration { get; }
        private Dispatchers.Dispatcher Dispatcher { get; }

        /// <summary>
        /// Null until the first Refresh gets past IsUpdated; it is the subject last given to the
        /// client and is handed to ECSConfiguration.Update with each change.
        /// </summary>
        private string ActiveSubjectId { get; set; }

        public ECSService(Dispatchers.Dispatcher dispatcher, Client client, ECSConfiguration ecsConfiguration)
        {
            this.Dispatcher = dispatcher;
            this.ECSClient = client;
            this.ECSConfiguration = ecsConfiguration;

            // Dispose removes this subscription before disposing the client.
            this.ECSClient.ConfigurationChanged += this.HandleConfigurationChanged;
        }

        public void Update()
        {
            // Fire-and-forget: the boolean result is dropped, and so is any exception from the
            // task.
            _ = this.Refresh(Timeout);
        }

        /// <summary>
        /// Static, so refreshes from every ECSService instance queue behind one another; the lock
        /// stays held until the wait below ends, up to the timeout.
        /// </summary>
        private static readonly AsyncLock Lock = new();

        public async Task<bool> Refresh(int timeout = Timeout)
        {
            return await Lock.Lock(async () =>
            {
                var user = UserSettings.Values.CurrentUser;

                // Skips the whole round trip when the subject is unchanged and the snapshot has
                // not expired.
                if (IsUpdated(user))
                {
                    return true;
                }

                // Only signs out once a subject has been set; the first refresh has none.
                if (this.ActiveSubjectId != null)
                {
                    this.ECSClient.SignOut();
                }

                this.ECSClient.AddQueryParameter(new QueryParameter("", "AccountType", user.Type.ToAccountType()));
                this.ECSClient.AddQueryParameter(new QueryParameter("", "RolloutEnvironment", user.SharePointRolloutEnvironment ?? string.Empty));
                this.ECSClient.AddQueryParameter(new QueryParameter("", "Cloud", user.SharePointCloudEnvironment ?? string.Empty));
                await this.Dispatcher.Dispatch(new RefreshFeatureFlagsTriggered()).ConfigureAwait(false);
                // The subject and the user id are set after all query parameters are added and the
                // trigger message is dispatched, so a change raised meanwhile is kept under the old subject.
                this.ActiveSubjectId = GetSubjectId(user);
                this.ECSClient.SetUserId(this.ActiveSubjectId);

                // RunContinuationsAsynchronously keeps the awaiting code from running inline
                // inside the event handler or timer that completes the promise.
                var promise = new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // Started without being awaited, so it runs beside the wait; after the delay it
                // always removes the handler, even when the refresh already succeeded.
                async void HandleTimeout()
                {
                    await Task.Delay(timeout).ConfigureAwait(false);
                    this.ConfigurationChanged -= HandleSingleUseRefresh;

                    // Bail out if loading flags succeeded before timeout
                    if (!promise.TrySetResult(false))
                    {
                        return;
                    }

                    // Reached only when this call completed the promise, so the timed-out message
                    // goes out at most once per refresh and never after a success.
                    await this.Dispatcher.Dispatch(new RefreshFeatureFlagsTimedOut()).ConfigureAwait(false);
                }

                // Completes with true once the snapshot is unexpired and the subject recorded by
                // ECSConfiguration matches the one this refresh set; otherwise it keeps waiting.
                void HandleSingleUseRefresh()
                {
                    // Outdated events are no longer interesting
                    if (DateTimeOffset.UtcNow > this.ConfigurationSnapshot.Expires)
                    {
                        return;
                    }

                    // Waiting for an older refresh
                    if (this.ActiveSubjectId != this.ECSConfiguration.SubjectId)
                    {
                        return;
                    }

                    this.ConfigurationChanged -= HandleSingleUseRefresh;

                    promise.TrySetResult(true);
                }

                this.ConfigurationChanged += HandleSingleUseRefresh;
                // Checked once at once, because the client may already hold a fresh configuration
                // for this subject.
                HandleSingleUseRefresh();
                HandleTimeout();

                return await promise.Task.ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// False while no subject has been set, because GetSubjectId never returns null and
        /// ActiveSubjectId starts as null.
        /// </summary>
        public bool IsUpdated(User user)
        {
            return GetSubjectId(user) == this.ActiveSubjectId &&
                   this.ConfigurationSnapshot.Expires > DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// The Disposed flag turns repeated calls into no-ops; the client is unsubscribed and
        /// disposed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    this.ECSClient.ConfigurationChanged -= this.HandleConfigurationChanged;
                    this.ECSClient.Dispose();
                }

                Disposed = true;
            }
        }

        private bool Disposed = false;

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ECSConfiguration is updated before the private event fires, so the subject check in a
        /// waiting refresh reads the new values; the refreshed message is dispatched last.
        /// </summary>
        private async void HandleConfigurationChanged(ConfigurationContext ctx)
        {
            this.ECSConfiguration.Update(this.ConfigurationSnapshot, this.ActiveSubjectId);
            this.ConfigurationChanged?.Invoke();

            await this.Dispatcher.Dispatch(new FeatureFlagsRefreshed(this.ECSConfiguration)).ConfigureAwait(false);
        }

        private event Action ConfigurationChanged;

        /// <summary>
        /// Milliseconds, as Task.Delay takes it; Update and a default Refresh wait up to five
        /// seconds.
        /// </summary>
        private const int Timeout = 5000;
    }

}
