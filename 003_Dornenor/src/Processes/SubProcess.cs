/*
 * Process entry that hands the current activation over to another app instance, blocking until the
 * redirect completes.
 */
using System;
using System.Collections.Generic;
using Dornenor.Contracts.Processes;
using Dornenor.Utils;
using Microsoft.Windows.AppLifecycle;

namespace Dornenor.Processes;

public class SubProcess : IProcess
{
    public void Run(
        AppInstance appInstance,
        AppActivationArguments activatedEventArgs,
        IEnumerable<string> args)
    {
        // Without activation arguments there is nothing to redirect, so it returns at once.
        if (activatedEventArgs == null)
        {
            return;
        }

        // RunSync blocks the calling thread until the asynchronous redirect finishes.
        AsyncUtility.RunSync(async () => await appInstance.RedirectActivationToAsync(activatedEventArgs));
    }
}
