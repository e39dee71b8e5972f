using Dornenor.Dispatchers;
using Dornenor.ExceptionHandlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using Windows.ApplicationModel.Activation;
using IServiceProvider = System.IServiceProvider;

namespace Dornenor.Views;

/// <summary>
/// The WinUI application: every activation, the first and those redirected from other instances,
/// becomes the message its handlers wait for, and the main window is shown.
/// </summary>
public sealed partial class App : Application
{
    private Dispatcher DornenorDispatcher { get; }

    private AppLifecycleLogger LifecycleLogger { get; }

    private WindowService WindowService { get; }

    private IServiceProvider Container { get; }

    private MainWindow? Window { get; set; }

    public App(Dispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService, IServiceProvider container)
    {
        InitializeComponent();
        // Exceptions on the UI thread, those of async void handlers among them, are logged and shown
        // before WinUI ends the app.
        UnhandledException += (_, e) => container.GetRequiredService<GlobalExceptionHandler>().HandleCriticalException(e.Exception);

        DornenorDispatcher = dispatcher;
        LifecycleLogger = lifecycleLogger;
        WindowService = windowService;
        Container = container;
    }

    public async void OnActivated(AppActivationArguments activationArgs, IEnumerable<string> args)
    {
        await ShowMainWindow().ConfigureAwait(false);
        await DornenorDispatcher.Dispatch(ToMessage(activationArgs, args)).ConfigureAwait(false);
    }

    /// <summary>
    /// The first activation comes with this process's arguments; a redirected one comes without
    /// (null) and brings its own command line, the program's path first.
    /// </summary>
    private static Message ToMessage(AppActivationArguments activationArgs, IEnumerable<string> args) => activationArgs?.Data switch
    {
        IFileActivatedEventArgs file => new FileActivated(file.Verb, file.Files),
        IProtocolActivatedEventArgs protocol => new ProtocolActivated(protocol.Uri),
        ILaunchActivatedEventArgs launch when args is null => ToMessage(null, NativeMethods.CommandLineToArgs(launch.Arguments).Skip(1)),
        _ when args?.Any() == true => new CommandLineActivated(args),
        _ => new LaunchActivated(),
    };

    /// <summary>
    /// The first activation runs on the UI thread and creates the window; redirected ones come on
    /// another thread and only bring the window to the front.
    /// </summary>
    private async Task ShowMainWindow()
    {
        if (Window is null)
        {
            Window = Container.GetRequiredService<MainWindow>();
            Window.Activate();
            LifecycleLogger.LaunchResponsive();
            return;
        }

        await WindowService.InvokeAsync(() => Window.Activate()).ConfigureAwait(false);
    }
}
