/*
 * Reports the launch source once per process state. The first `ILaunchSource` message sets a flag
 * in `AppConfiguration` and dispatches its launch info. Every later one returns early because the
 * flag is already set. The handler runs at Low priority instead of the default Normal.
 */
using System;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Config;
using Dornenor.Contracts.Messages;

namespace Dornenor.Handlers;

public class DetectLaunchSourceHandler : Handler<ILaunchSource>
{
    public override Priority Priority => Priority.Low;
    public DetectLaunchSourceHandler(IScopedDispatcher dispatcher, Logger logger)
        : base(dispatcher, logger)
    { }
    public override async Task Handle(ILaunchSource message)
    {
        if (AppConfiguration.LaunchSourceDetected)
        {
            return;
        }
        AppConfiguration.LaunchSourceDetected = true;
        await Dispatcher.Dispatch(new LaunchSourceDetected(message.ToLaunchInfo())).ConfigureAwait(false);
    }
}
