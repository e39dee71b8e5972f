/*
 * WinUI control code-behind that exposes its DataContext as a typed view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Dornenor.ViewModels;

namespace Dornenor.Views;

public sealed partial class MainView : UserControl
{
    /// <summary>
    /// Re-read on each access, so it follows later DataContext changes; null otherwise.
    /// </summary>
    public MainViewModel? ViewModel => DataContext as MainViewModel;

    public MainView()
    {
        InitializeComponent();
    }
}
