/*
 * Responds to WebAppInitialized by awaiting WebAppCapabilitiesService.Initialize. The handler
 * completes only when initialization does, and any exception from it propagates to the caller of
 * Handle.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    public class WebAppInitializedHandler : Handler<WebAppInitialized>
    {
        private WebAppCapabilitiesService WebAppCapabilitiesService { get; }

        public WebAppInitializedHandler(IScopedDispatcher dispatcher, Logger logger, WebAppCapabilitiesService webAppCapabilitiesService) : base(dispatcher, logger)
        {
            WebAppCapabilitiesService = webAppCapabilitiesService;
        }

        public override async Task Handle(WebAppInitialized message)
        {

            await WebAppCapabilitiesService.Initialize().ConfigureAwait(false);
        }
    }
}
