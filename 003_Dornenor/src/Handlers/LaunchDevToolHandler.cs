using System;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Views;

namespace Dornenor.Handlers;

/// <summary>
/// Opens the DevTool window, whose configuration overrides are meant for development only: in
/// production the request is rejected.
/// </summary>
public class LaunchDevToolHandler(IScopedDispatcher dispatcher, Logger logger, WindowService windowService)
    : Handler<LaunchDevTool>(dispatcher, logger)
{
    private WindowService WindowService { get; } = windowService;

    public override async Task Handle(LaunchDevTool message)
    {
        if (AppConfiguration.AppEnvironment == Contracts.Config.Environment.Production)
        {
            await Dispatcher.Dispatch(new LaunchDevToolRejected()).ConfigureAwait(false);
            return;
        }

        try
        {
            // The window has to be made on the UI thread; false means it could not be reached.
            var launched = await WindowService.InvokeAsync(() =>
            {
                new DevTool().Activate();
                return true;
            }).ConfigureAwait(false);

            await Dispatcher.Dispatch(launched ? new DevToolLaunched() : new LaunchDevToolFailed(null)).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            await Dispatcher.Dispatch(new LaunchDevToolFailed(e)).ConfigureAwait(false);
        }
    }
}
