/*
 * Reacts to sign-in by refreshing ECS, scheduling the user session refresh and recording the
 * signed-in user's type on the shared app info. Handle returns a completed task without waiting
 * for any of this work.
 */
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers
{
    public class SignedInHandler : Handler<SignedIn>
    {
        private ECSService ECSService { get; }
        private UserSessionRefreshScheduler UserSessionRefreshScheduler { get; }
        private DornenorWindowsAppInfo DornenorWindowsAppInfo { get; }

        public SignedInHandler(IScopedDispatcher dispatcher, Logger logger, ECSService ecsService, UserSessionRefreshScheduler userSessionRefreshScheduler, DornenorWindowsAppInfo dornenorWindowsAppInfo)
            : base(dispatcher, logger)
        {
            ECSService = ecsService;
            UserSessionRefreshScheduler = userSessionRefreshScheduler;
            DornenorWindowsAppInfo = dornenorWindowsAppInfo;
        }

        /// <inheritdoc/>
        public override Task Handle(SignedIn message)
        {
            ECSService.Update();
            // The task from Schedule is not awaited, so Handle completes while scheduling may
            // still be running, and its failures do not reach the dispatcher.
            UserSessionRefreshScheduler.Schedule(true).ConfigureAwait(false);
            // The user type is copied from the payload onto the shared DornenorWindowsAppInfo
            // instance, replacing any previous value.
            DornenorWindowsAppInfo.UserType = message.Payload.User.Type;
            return Task.CompletedTask;
        }
    }
}
