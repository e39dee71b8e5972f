/*
 * Code-behind that loads the control's markup and exposes its DataContext typed as the update view
 * model.
 */
using Microsoft.UI.Xaml.Controls;
using Dornenor.ViewModels;

namespace Dornenor.Views
{
    public sealed partial class AppUpdateView : UserControl
    {
        public AppUpdateViewModel ViewModel
        {
            get
            {
                // Yields null for any other DataContext.
                return DataContext as AppUpdateViewModel;
            }
        }

        public AppUpdateView()
        {
            this.InitializeComponent();
        }
    }
}
