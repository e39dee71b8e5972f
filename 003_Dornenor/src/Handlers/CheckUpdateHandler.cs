/*
 * Asks the Store for pending app and optional package updates at low priority and reports the
 * result as UpdateNotFound, UpdateDetected or CheckUpdateFailed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers;

public class CheckUpdateHandler(
    IScopedDispatcher dispatcher,
    Logger logger,
    StoreContextService storeContextService)
    : Handler<CheckUpdate>(dispatcher, logger)
{
    public override Priority Priority => Priority.Low;
    private StoreContextService StoreContextService { get; } = storeContextService;

    public override async Task Handle(CheckUpdate message)
    {
        try
        {
            var updates = await StoreContextService.Context.GetAppAndOptionalStorePackageUpdatesAsync();
            // An empty result ends the check early with UpdateNotFound, so UpdateDetected is only
            // sent when at least one update exists.
            if (!updates.Any())
            {
                await Dispatcher.Dispatch(new UpdateNotFound()).ConfigureAwait(false);
                return;
            }

            // True if any returned update is marked mandatory; for example, one optional and one
            // mandatory update give UpdateDetected(true).
            var mandatory = updates.FirstOrDefault(update => update.Mandatory) != null;
            await Dispatcher.Dispatch(new UpdateDetected(mandatory)).ConfigureAwait(false);
        }
        catch (System.Exception e)
        {
            // Exceptions from the Store query or from the dispatches above end up here as
            // CheckUpdateFailed.
            await Dispatcher.Dispatch(new CheckUpdateFailed(e)).ConfigureAwait(false);
        }
    }
}
