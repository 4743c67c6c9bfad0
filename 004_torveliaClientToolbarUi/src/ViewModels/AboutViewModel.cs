using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    /// <summary>
    /// Model of the about box: product and version text, copyright line and the command that
    /// closes the box.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public string ProductInfo
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Copyright
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public ICommand CloseCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }
    }
}
