/*
 * Handles an InstallUpdate message by asking the Store for pending package updates and installing
 * them. If none are found it dispatches UpdateNotFound. Otherwise it registers for restart,
 * re-initializes the Store context and runs the download and install through the window's
 * InvokeAsync, relaying progress as UpdateProgressChanged messages. The final state becomes
 * UpdateCancelled or UpdateInstalled, and every other outcome, including thrown exceptions, ends
 * as InstallUpdateFailed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Utils;
using Windows.Services.Store;

namespace Dornenor.Handlers;

public class InstallUpdateHandler : Handler<InstallUpdate>
{
    public override Priority Priority => Priority.Low;

    private WindowService Window { get; }
    private StoreContextService StoreContextService { get; }

    public InstallUpdateHandler(IScopedDispatcher dispatcher, Logger logger, WindowService window, StoreContextService storeContextService) : base(dispatcher, logger)
    {
        Window = window;
        StoreContextService = storeContextService;
    }

    public override async Task Handle(InstallUpdate message)
    {
        try
        {
            var updates = await StoreContextService.Context.GetAppAndOptionalStorePackageUpdatesAsync();

            if (!updates.Any())
            {
                // Returns early so no restart is registered and no install runs when the Store
                // reports no updates.
                await Dispatcher.Dispatch(new UpdateNotFound()).ConfigureAwait(false);
                return;
            }
            
            // Register for automatic restart
            NativeMethods.RegisterApplicationRestart(null, 0);

            // Re-initialize StoreContextService
            StoreContextService.Initialize();

            // Needs to be dispatched to the main thread
            var result = await Window.InvokeAsync(async () =>
            {
                // Uses the re-initialized Context, while the updates list came from the Context
                // read before Initialize was called.
                var operation = StoreContextService.Context.RequestDownloadAndInstallStorePackageUpdatesAsync(updates);
                operation.Progress += async (asyncInfo, progress) => { await Dispatcher.Dispatch(new UpdateProgressChanged(progress.PackageUpdateState, progress.PackageDownloadProgress)).ConfigureAwait(false); };
                return await operation.AsTask().ConfigureAwait(false);
            }).ConfigureAwait(false);

            switch (result.OverallState)
            {
                case StorePackageUpdateState.Canceled:
                    await Dispatcher.Dispatch(new UpdateCancelled()).ConfigureAwait(false);
                    break;
                case StorePackageUpdateState.Completed:
                    await Dispatcher.Dispatch(new UpdateInstalled()).ConfigureAwait(false);
                    break;
                // Any state besides Canceled and Completed, such as an error state, is thrown so
                // the first catch below reports it.
                default:
                    throw new InstallUpdateException(result.OverallState);
            }
        }
        catch (InstallUpdateException exception)
        {
            await Dispatcher.Dispatch(new InstallUpdateFailed(exception)).ConfigureAwait(false);
        }
        catch (Exception exception)
        {            
            // Wraps any other exception so InstallUpdateFailed always carries an
            // InstallUpdateException.
            await Dispatcher.Dispatch(new InstallUpdateFailed(new InstallUpdateException(exception))).ConfigureAwait(false);
        }
    }
}
