using Dornenor.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views;

public sealed partial class SignInView : UserControl
{
    /// <summary>
    /// Null unless DataContext is a SignInViewModel; the XAML bindings read through it.
    /// </summary>
    public SignInViewModel ViewModel => DataContext as SignInViewModel;

    public SignInView()
    {
        InitializeComponent();
    }
}
