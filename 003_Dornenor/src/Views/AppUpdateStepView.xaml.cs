/*
 * Code-behind that loads the control's markup and exposes its DataContext typed as the step view
 * model.
 */
using Microsoft.UI.Xaml.Controls;
using Dornenor.ViewModels;

namespace Dornenor.Views
{
    public sealed partial class AppUpdateStepView : UserControl
    {
        public AppUpdateStepViewModel ViewModel
        {
            get
            {
                // Null when the DataContext is unset or of another type.
                return DataContext as AppUpdateStepViewModel;
            }
        }

        public AppUpdateStepView()
        {
            this.InitializeComponent();
        }
    }
}
