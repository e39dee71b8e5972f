/*
 * Sets up the application's main window: the constructor binds it to the window service, sets the
 * icon and right-to-left layout, resolves the router from the container, subscribes to close
 * events and restores the saved placement. A close attempt is cancelled and replaced by a
 * CloseApplication message sent through the dispatcher. The router is disposed only once the
 * window has actually closed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Dispatchers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Loggers;
using Dornenor.Utils;
using Windows.ApplicationModel.Resources.Core;
using IServiceProvider = System.IServiceProvider;

namespace Dornenor.Views;

public sealed partial class MainWindow : Window
{
    private ResourceMap ResourceMap { get; } = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor");
    
    /// <summary>
    /// Looked up in the resource subtree each time the property is read.
    /// </summary>
    public string WindowTitle => ResourceMap.GetValue("AppName").ValueAsString;
    
    public Router Router { get; }
    
    public WindowPlacementManager WindowPlacementManager { get; }
    
    private Logger Logger { get; }
    
    private Dispatcher DornenorDispatcher { get; }
    
    private WindowService WindowService { get; }

    public MainWindow(
        WindowService windowService,
        WindowPlacementManager windowPlacementManager,
        Logger logger,
        Dispatcher dispatcher,
        IServiceProvider container)
    {
        InitializeComponent();

        WindowService = windowService;
        WindowService.SetWindow(this);
        WindowService.SetIcon();
        // SetFlowDirection reads WindowService.Handle, so it must run after WindowService is
        // assigned and given this window.
        SetFlowDirection();

        WindowPlacementManager = windowPlacementManager;
        Router = container.GetRequiredService<Router>();
        Logger = logger;
        DornenorDispatcher = dispatcher;
        AppWindow.Closing += OnClosing;
        Closed += OnClosed;
        
        RestoreWindowPlacement();
    }

    private void OnClosed(object sender, WindowEventArgs args)
    {
        Router.Dispose();
    }
    
    private async void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        Logger.Log("User attempting to close the application");
        // Cancelling keeps the window open; shutting down is left to whatever handles the
        // dispatched CloseApplication message.
        args.Cancel = true;
        await DornenorDispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
    }

    private void RestoreWindowPlacement()
    {
        WindowPlacementManager.Apply(UserSettings.Values.WindowPlacement);
    }

    private void SetFlowDirection()
    {
        // Left-to-right cultures keep the default layout.
        if (!AppConfiguration.AppCultureInfo.TextInfo.IsRightToLeft)
        {
            return;
        }

        int windowStyle = NativeMethods.GetWindowLongPtr(WindowService.Handle, NativeMethods.WindowLongIndexFlags.GWL_EXSTYLE);
        // ORs the RTL layout flag into the existing extended style so the other flags are kept.
        NativeMethods.SetWindowLongPtr(WindowService.Handle, NativeMethods.WindowLongIndexFlags.GWL_EXSTYLE, windowStyle | NativeMethods.WindowStyles.WS_EX_LAYOUTRTL);
        // Mirrors the XAML content as well as the native window frame.
        RootView.FlowDirection = FlowDirection.RightToLeft;
    }
}
