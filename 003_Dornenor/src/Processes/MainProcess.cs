using System;
using System.Collections.Generic;
using System.Threading;
using Dornenor.Contracts.Processes;
using Dornenor.Loggers;
using Dornenor.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;

namespace Dornenor.Processes;

/// <summary>
/// Represents the main process of the application, responsible for initializing and starting the application.
/// </summary>
public class MainProcess : IProcess
{
	private Logger Logger { get; }
	private IServiceProvider Container { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="MainProcess"/> class.
	/// </summary>
	/// <param name="logger">The logger instance.</param>
	/// <param name="container">The service provider instance.</param>
	public MainProcess(Logger logger, IServiceProvider container)
	{
		Logger = logger;
		Container = container;
	}

	/// <inheritdoc />
	public void Run(AppInstance appInstance, AppActivationArguments activatedEventArgs, IEnumerable<string> args)
	{
		Logger.Log("Launching application");
		// Application.Start blocks on this thread until the UI exits, so the callback must do all
		// of the UI setup.
		Application.Start(_ =>
		{
			// Installing the dispatcher queue context makes awaits in UI code resume on the UI
			// thread.
			var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
			SynchronizationContext.SetSynchronizationContext(context);
			// App is resolved inside the callback because it has to be created after XAML starts
			// on this thread.
			var app = Container.GetRequiredService<App>();
			// The handler is attached before the first activation runs, so activations that other
			// instances redirect here still reach the same App. They bring their own command line,
			// so this process's args are not handed on.
			appInstance.Activated += (_, e) => app.OnActivated(e, null);
			app.OnActivated(activatedEventArgs, args);
		});
	}
}
