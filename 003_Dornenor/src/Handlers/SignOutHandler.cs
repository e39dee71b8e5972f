/*
 * Handles SignOut. It dispatches SignOutRejected when the current user is already Anonymous.
 * Otherwise it replaces the current user, records whether the sign-in screen should mute errors,
 * and dispatches SignedOut.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.ViewModels.RouteKeys;
using System;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class SignOutHandler : Handler<SignOut>
    {
        public AppState AppState { get; }

        public SignOutHandler(IScopedDispatcher dispatcher, Logger logger, AppState appState) : base(dispatcher, logger)
        {
            AppState = appState;
        }

        public override async Task Handle(SignOut message)
        {
            if (UserSettings.Values.CurrentUser.Type == Contracts.Entities.UserType.Anonymous)
            {
                await Dispatcher.Dispatch(new SignOutRejected()).ConfigureAwait(false);
                return;
            }

            // Reset users preference to anonymous after sign-out
            UserSettings.Values.CurrentUser = new Entities.User(defaultToSystemAccount: false);
            // A null payload or a null MuteError gives false, so errors are not muted.
            AppState.MuteErrorOnSignInScreen = message.Payload?.MuteError ?? false;

            await Dispatcher.Dispatch(new SignedOut()).ConfigureAwait(false);
        }
    }
}
