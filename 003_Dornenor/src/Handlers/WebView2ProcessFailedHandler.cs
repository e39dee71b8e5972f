/*
 * Reacts only to critical WebView2 process failures. It navigates to the process-failed page and
 * then dispatches UnmountUnderlay.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.ViewModels.RouteKeys;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class WebView2ProcessFailedHandler : Handler<WebView2ProcessFailed>
    {
        public WebView2ProcessFailedHandler(IScopedDispatcher dispatcher, Logger logger) : base(dispatcher, logger)
        {
        }

        public override async Task Handle(WebView2ProcessFailed message)
        {
            // A non-critical failure returns without dispatching anything.
            if (!message.Critical)
            {
                return;
            }

            await Dispatcher.Dispatch(new NavigateToPage(new WebView2ProcessFailedRouteKey())).ConfigureAwait(false);
            await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
        }
    }
}
