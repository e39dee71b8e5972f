/*
 * On an established session, clears the sign-in screen flags in the shared AppState and records
 * launch-visible completion under this handler's full type name. It does all of this synchronously
 * and returns a completed task.
 */
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers
{
    public class SessionEstablishedHandler : Handler<SessionEstablished>
    {
        private AppState AppState { get; }
        private AppLifecycleLogger AppLifecycleLogger { get; }

        public SessionEstablishedHandler(IScopedDispatcher dispatcher, Logger logger, AppState appState, AppLifecycleLogger appLifecycleLogger)
            : base(dispatcher, logger)
        {
            AppState = appState;
            AppLifecycleLogger = appLifecycleLogger;
        }

        /// <inheritdoc/>
        public override Task Handle(SessionEstablished message)
        {
            AppState.IsSignInScreenShown = false;
            AppState.MuteErrorOnSignInScreen = false;

            // The handler's full type name is passed as the identifier for the completed launch
            // step.
            AppLifecycleLogger.LaunchVisibleComplete(GetType().FullName!);

            return Task.CompletedTask;
        }
    }
}
