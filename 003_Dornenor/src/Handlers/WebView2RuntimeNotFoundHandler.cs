/*
 * When no WebView2 runtime is found, navigates to the runtime-not-found page. It then dispatches
 * UnmountUnderlay after the navigation has been awaited.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.ViewModels.RouteKeys;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class WebView2RuntimeNotFoundHandler : Handler<WebView2RuntimeNotFound>
    {
        public WebView2RuntimeNotFoundHandler(IScopedDispatcher dispatcher, Logger logger) : base(dispatcher, logger)
        {
        }

        public override async Task Handle(WebView2RuntimeNotFound message)
        {
            await Dispatcher.Dispatch(new NavigateToPage(new WebView2RuntimeNotFoundRouteKey())).ConfigureAwait(false);
            await Dispatcher.Dispatch(new UnmountUnderlay()).ConfigureAwait(false);
        }
    }
}
