/*
 * When WebView2 initialization fails, navigates to an error page whose route key carries the
 * message's target URI. It dispatches UnmountUnderlay only after that navigation has been awaited.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.ViewModels.RouteKeys;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class WebView2InitFailedHandler : Handler<WebView2InitFailed>
    {
        public WebView2InitFailedHandler(IScopedDispatcher dispatcher, Logger logger) : base(dispatcher, logger)
        {
        }

        public override async Task Handle(WebView2InitFailed message)
        {
            await Dispatcher.Dispatch(new NavigateToPage(new WebView2InitFailedRouteKey(message.TargetUri))).ConfigureAwait(false);
            await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
        }
    }
}
