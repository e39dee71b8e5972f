namespace Dornenor.Views
{
    public sealed partial class AppUpdateStepView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Null when DataContext is not an AppUpdateStepViewModel; bindings then use their
        /// Collapsed fallbacks.
        /// </summary>
        public global::Dornenor.ViewModels.AppUpdateStepViewModel ViewModel
        {
            get
            {
                return base.DataContext as global::Dornenor.ViewModels.AppUpdateStepViewModel;
            }
        }

        public AppUpdateStepView()
        {
            this.InitializeComponent();
        }
    }
}
