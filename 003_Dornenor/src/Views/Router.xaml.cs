using Dornenor.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views;

/// <summary>
/// Shows the router's page over its underlay; disposing it disposes the router and its views'
/// models.
/// </summary>
public sealed partial class Router : UserControl, IDisposable
{
    public RouterViewModel ViewModel { get; }

    public Router(RouterViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
    }

    public void Dispose() => ViewModel.Dispose();
}
