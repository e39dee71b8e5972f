namespace Dornenor.Views
{
    public sealed partial class AppUpdateView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Read from DataContext on each access; null unless it holds an AppUpdateViewModel.
        /// </summary>
        public global::Dornenor.ViewModels.AppUpdateViewModel ViewModel
        {
            get
            {
                return base.DataContext as global::Dornenor.ViewModels.AppUpdateViewModel;
            }
        }

        public AppUpdateView()
        {
            this.InitializeComponent();
        }
    }
}
