/*
 * User control that loads its XAML layout and exposes its data context as a typed view model.
 */
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views
{
    /// <summary>
    /// MessageView
    /// </summary>
    public sealed partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null if DataContext is unset or holds another type, since the as cast does not throw.
        /// </summary>
        public Dornenor.ViewModels.MessageViewModel ViewModel => DataContext as Dornenor.ViewModels.MessageViewModel;
    }
}
