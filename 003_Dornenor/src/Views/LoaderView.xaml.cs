/*
 * WinUI control code-behind that exposes its DataContext as a typed view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Dornenor.ViewModels;

namespace Dornenor.Views;

public sealed partial class LoaderView : UserControl
{
    /// <summary>
    /// Yields null when DataContext is unset or holds another type.
    /// </summary>
    public LoaderViewModel? ViewModel => DataContext as LoaderViewModel;

    public LoaderView()
    {
        InitializeComponent();
    }
}
