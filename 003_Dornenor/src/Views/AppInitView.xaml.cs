/*
 * XAML control code-behind; ViewModel casts DataContext to AppInitViewModel, giving null for any
 * other context.
 */
using Microsoft.UI.Xaml.Controls;
using Dornenor.ViewModels;

namespace Dornenor.Views;

public sealed partial class AppInitView : UserControl
{
    public AppInitViewModel ViewModel => DataContext as AppInitViewModel;

    public AppInitView()
    {
        InitializeComponent();
    }
}
