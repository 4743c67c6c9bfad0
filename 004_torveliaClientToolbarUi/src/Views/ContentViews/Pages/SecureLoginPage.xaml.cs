using System.Windows.Controls;
using System.Windows.Media;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages
{
    /// <summary>
    /// In-pane login and registration page over a <see cref="RegistrationViewModel"/>; its button
    /// runs the model's RegisterCommand.
    /// </summary>
    public partial class SecureLoginPage : UserControl
    {
        public SecureLoginPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gives the page a new view model. With useDemoData the model is filled with sample data
        /// that shows the given icons and trust level; without it the model starts empty and the
        /// other arguments are not used.
        /// </summary>
        public void CreateViewModel(bool useDemoData, ImageSource icon, ImageSource smallIcon, string trustLevel)
        {
            this.DataContext = useDemoData
                ? new RegistrationViewModel(icon, smallIcon, trustLevel, null, null)
                : new RegistrationViewModel();
        }

        /// <summary>
        /// The page's view model; null before CreateViewModel.
        /// </summary>
        public RegistrationViewModel GetVm()
        {
            return this.DataContext as RegistrationViewModel;
        }
    }
}
