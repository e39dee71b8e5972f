using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Facades;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Utils;
using Dornenor.Views;

namespace Dornenor.Handlers;

public class CloseApplicationHandler(
    IScopedDispatcher dispatcher,
    Logger logger,
    App application,
    WebView2Facade webView2,
    WindowPlacementManager windowPlacementManager,
    WindowService windowService)
    : Handler<CloseApplication>(dispatcher, logger)
{
    private App Application { get; } = application;
    private WebView2Facade WebView2 { get; } = webView2;
    private WindowPlacementManager WindowPlacementManager { get; } = windowPlacementManager;
    private WindowService WindowService { get; } = windowService;

    public override async Task Handle(CloseApplication message)
    {
        // When the web page reports it cannot close, the app stays open and no placement is saved.
        if (!await IsCloseable().ConfigureAwait(false))
        {
            await Dispatcher.Dispatch(new CloseApplicationSuspended()).ConfigureAwait(false);
            return;
        }

        System.Exception exception = null;

        // Placement saving failures are held back so the app still exits and the initiated message
        // is dispatched first.
        try
        {
            var windowPlacement = await WindowPlacementManager.Snapshot().ConfigureAwait(false);
            // Writes settings only when the snapshot differs from the stored placement, avoiding a
            // redundant save.
            if (windowPlacement != null && windowPlacement != UserSettings.Values.WindowPlacement)
            {
                UserSettings.Values.WindowPlacement = windowPlacement;
            }
        }
        catch (System.Exception e)
        {
            exception = e;
        }

        // Exit runs through the window service rather than directly from this background
        // continuation.
        await WindowService.InvokeAsync(Application.Exit).ConfigureAwait(false);

        await Dispatcher.Dispatch(new CloseApplicationInitiated()).ConfigureAwait(false);

        // Fire and forget logic should go below this line to prevent it from messing with seq event order
        if (exception != null) ExceptionDispatchInfo.Capture(exception).Throw();
    }

    /// <summary>
    /// Every failure path returns true, so an error while querying the page never keeps the app
    /// open.
    /// </summary>
    private async Task<bool> IsCloseable()
    {
        try
        {
            // OPTIMIZATION: don't use WebView2 facade if it isn't ready, which also destroys it in the process
            if (!await WebView2.IsReady().ConfigureAwait(false))
            {
                return true;
            }

            var result = await WebView2.ExecuteScriptAsync(
                "window.dornenorWebApp && window.dornenorWebApp.isCloseable"
            ).ConfigureAwait(false);
            // Only the exact script result "false" blocks closing; a missing web app object yields
            // "null", which allows closing.
            return result != "false";
        }
        // 0x8001010E: The application called an interface that was marshaled for a different thread (during shutting down).
        // See https://stackoverflow.com/questions/57600482/what-causes-0x8001010e-errors-and-otherwise-how-are-they-raised
        // This error could probably be caused by WebView2 being disposed before calling CoreWebView2.ExecuteScriptAsync
        // Related error: https://github.com/microsoft/microsoft-ui-xaml/issues/7100
        // For now, handle as RPC_E_DISCONNECTED / System.InvalidOperationException COMException
        catch (System.ObjectDisposedException e)
        {
            await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            return true;
        }
        catch (System.InvalidOperationException e)
        {
            await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            return true;
        }
        // Thrown when Visual Studio is being restarted in the middle of a running task (VS bug?) 
        catch (System.Threading.Tasks.TaskCanceledException e)
        {
            await Dispatcher.Dispatch(new DisposedWebView2Detected(e)).ConfigureAwait(false);
            return true;
        }
        catch (System.Exception e)
        {
            Logger.Log(e);
            return true;
        }
    }
}
