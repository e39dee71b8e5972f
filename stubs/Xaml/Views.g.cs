// Off Windows only: stand-in for the part of each view that the XAML compiler (a Windows program)
// generates from the .xaml files: InitializeComponent and the x:Name fields that code-behind uses.
// On Windows the real XAML compile runs and this file is not compiled.
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views;

public sealed partial class App
{
    private void InitializeComponent() { }
}

public sealed partial class Router
{
    private void InitializeComponent() { }
}

public sealed partial class MainWindow
{
    private ContentControl RootView = new();

    private void InitializeComponent() { }
}

public sealed partial class DevTool
{
    private void InitializeComponent() { }
}

public sealed partial class DevToolContent
{
    private StackPanel Form = new();

    private void InitializeComponent() { }
}

public sealed partial class AppInitView
{
    private void InitializeComponent() { }
}

public sealed partial class AppUpdateView
{
    private void InitializeComponent() { }
}

public sealed partial class AppUpdateStepView
{
    private void InitializeComponent() { }
}

public sealed partial class AppUpdateRetryExhaustedView
{
    private void InitializeComponent() { }
}

public sealed partial class LoaderView
{
    private void InitializeComponent() { }
}

public sealed partial class MessageView
{
    private void InitializeComponent() { }
}

public sealed partial class MainView
{
    private void InitializeComponent() { }
}

public sealed partial class SignInView
{
    private void InitializeComponent() { }
}
