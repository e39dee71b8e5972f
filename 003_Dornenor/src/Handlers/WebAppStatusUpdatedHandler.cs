using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{
    /// <summary>
    /// Flushes messages queued by the dispatcher whenever the web app status changes.
    /// </summary>
    public class WebAppStatusUpdatedHandler : Handler<WebAppStatusUpdated>
    {
        // Defer dispatching of QueuedMessages as long as possible, preferably after every other handler is done
        public override Priority Priority => Priority.Low;

        public WebAppStatusUpdatedHandler(IScopedDispatcher dispatcher, Logger logger) : base(dispatcher, logger)
        {
        }

        public override async Task Handle(WebAppStatusUpdated message)
        {
            // Dispatch all queued messages after changing WebApp status
            await Dispatcher.DispatchQueuedMessages().ConfigureAwait(false);
        }
    }
}
