/*
 * XAML control code-behind whose ViewModel property casts DataContext with as, returning null
 * unless an AppUpdateRetryExhaustedViewModel is assigned.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;

using Dornenor.ViewModels;

namespace Dornenor.Views;

public sealed partial class AppUpdateRetryExhaustedView : UserControl
{
    public AppUpdateRetryExhaustedViewModel ViewModel => DataContext as AppUpdateRetryExhaustedViewModel;

    public AppUpdateRetryExhaustedView()
    {
        InitializeComponent();
    }
}
