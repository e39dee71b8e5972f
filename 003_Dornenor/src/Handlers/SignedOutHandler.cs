/*
 * After sign-out, calls ECSService.Update and suspends the user session refresh scheduler. It then
 * dispatches navigation to the sign-out page and UnmountUnderlay, awaiting each one in turn.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.RouteKeys;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class SignedOutHandler : Handler<SignedOut>
    {
        private ECSService ECSService { get; }

        private UserSessionRefreshScheduler UserSessionRefreshScheduler { get; }

        public SignedOutHandler(IScopedDispatcher dispatcher, Logger logger, ECSService ecsService, UserSessionRefreshScheduler userSessionRefreshScheduler) : base(dispatcher, logger)
        {
            ECSService = ecsService;
            UserSessionRefreshScheduler = userSessionRefreshScheduler;
        }

        public override async Task Handle(SignedOut message)
        {
            ECSService.Update();

            UserSessionRefreshScheduler.Suspend();

            // The navigation is awaited before UnmountUnderlay is dispatched, so the sign-out page
            // is requested first.
            await Dispatcher.Dispatch(new NavigateToPage(new SignOutRouteKey())).ConfigureAwait(false);
            await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
        }
    }
}
