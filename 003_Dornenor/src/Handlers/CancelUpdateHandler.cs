/*
 * Cancels in-progress Store installs of this app at low priority. It fetches the Store queue items
 * for the configured app Store id, requests cancellation on all of them in parallel and waits for
 * every one, then dispatches UpdateCancelled. Any exception along the way is reported as
 * CancelUpdateFailed instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers;

public class CancelUpdateHandler(
    IScopedDispatcher dispatcher,
    Logger logger,
    StoreContextService storeContextService)
    : Handler<CancelUpdate>(dispatcher, logger)
{
    public override Priority Priority => Priority.Low;
    private StoreContextService StoreContextService { get; } = storeContextService;

    public override async Task Handle(CancelUpdate message)
    {
        try
        {
            var storeQueueItems = await StoreContextService.Context.GetStoreQueueItemsAsync([AppConfiguration.AppStoreId]);

            // An empty queue gives an already completed WhenAll, so UpdateCancelled is still
            // dispatched.
            await Task.WhenAll(storeQueueItems.Select(item => item.CancelInstallAsync().AsTask())).ConfigureAwait(false);

            await Dispatcher.Dispatch(new UpdateCancelled()).ConfigureAwait(false);
        }
        catch (System.Exception e)
        {
            await Dispatcher.Dispatch(new CancelUpdateFailed(e)).ConfigureAwait(false);
        }
    }
}
