/*
 * Starts the application: it checks for a single live instance using an app-instance key and a
 * named mutex, then builds a dependency injection container from service providers and hands
 * control to the process service. If another instance holds the key but this process gets the
 * mutex, that instance is treated as residue, killed, and startup is retried. Providers are
 * registered, booted in order, and shut down in reverse inside a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using Dornenor.ExceptionHandlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Windows.AppLifecycle;
using WinRT;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;

namespace Dornenor;

public static class Program
{
  [STAThread]
  public static void Main(string[] args)
  {
    StartApp(args, 3);
  }

  private static void StartApp(string[] args, int retry)
  {
    try
    {
      var appInstance = AppInstance.FindOrRegisterForKey(AppConfiguration.AppId);
      AppConfiguration.IsMainProcess = appInstance.IsCurrent;
      using var mutex = new Mutex(false, AppConfiguration.AppId);
      var hasHandle = false;
      try
      {
        // A zero timeout means the mutex is only tested, never waited on.
        hasHandle = mutex.WaitOne(0, false);
      }
      catch (AbandonedMutexException)
      {
        // The abandoned wait leaves this thread owning the mutex, so it is released before trying
        // again.
        mutex.ReleaseMutex();
        hasHandle = mutex.WaitOne(0, false);
      }

      var residueProcessDetected = false;

      // The key belongs to another instance that does not hold the mutex, which marks that
      // instance as a leftover.
      if (!appInstance.IsCurrent && hasHandle)
      {
        residueProcessDetected = true;
        var process = Process.GetProcessesByName(AppConfiguration.AppName)
          .FirstOrDefault(p => p.Id == appInstance.ProcessId);
        if (process is not null)
        {
          process.Kill(true);
          process.WaitForExit();
          // The retry count is kept, because the leftover is gone.
          StartApp(args, retry);
          return;
        }

        if (retry > 0)
        {
          StartApp(args, retry - 1);
          return;
        }
      }

      IServiceCollection container = new ServiceCollection();

      IEnumerable<IServiceProvider> serviceProviders = ServiceProviderConfiguration.Essential;
      // A process that still detects residue after its retries boots only the essential providers.
      if (AppConfiguration.IsMainProcess is true && !residueProcessDetected)
      {
        serviceProviders = serviceProviders.Concat(ServiceProviderConfiguration.Full);
      }

      // The sequence is built once so that registering, booting and shutting down all use the same
      // provider objects.
      serviceProviders = serviceProviders.ToArray();
      foreach (var serviceProvider in serviceProviders)
      {
        serviceProvider.Register(container);
      }

      using var builtContainer = container.BuildServiceProvider();
      try
      {
        foreach (var serviceProvider in serviceProviders)
        {
          AsyncUtility.RunSync(async () => { await serviceProvider.Boot(builtContainer).ConfigureAwait(false); });
        }

        var logger = builtContainer.GetRequiredService<Logger>();
        logger.Log(new ProcessLaunched());

        if (residueProcessDetected)
        {
          logger.Log(new ResidueProcessDetected());
          // Returning still runs the finally block, so providers are shut down.
          return;
        }

        AppActivationArguments appActivationArguments = null;
        try
        {
          ComWrappersSupport.InitializeComWrappers();
          appActivationArguments = appInstance.GetActivatedEventArgs();
        }
        catch (Exception ex)
        {
          // A failure here is logged, and Run receives null arguments.
          logger.Log(ex);
        }

        builtContainer.GetRequiredService<Contracts.Processes.IProcess>().Run(appInstance, appActivationArguments, args);
      }
      catch (Exception ex)
      {
        builtContainer.GetRequiredService<GlobalExceptionHandler>().HandleCriticalException(ex);
      }
      finally
      {
        builtContainer.GetRequiredService<Logger>().Log(new ProcessTerminated());
        foreach (var serviceProvider in serviceProviders.Reverse())
        {
          AsyncUtility.RunSync(async () => { await serviceProvider.Shutdown(builtContainer).ConfigureAwait(false); });
        }
      }
    }
    catch (Exception ex)
    {
      // After the message box the exception is rethrown, ending the process.
      GlobalExceptionHandler.ShowErrorMessageBox(ex);
      throw;
    }
  }
}
