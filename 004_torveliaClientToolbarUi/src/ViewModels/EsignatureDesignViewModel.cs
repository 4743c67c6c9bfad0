/*
 * Exposes a Url that reads null until set and a CloseCommand that outside code assigns.
 */
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class EsignatureDesignViewModel : ViewModelBase {
        public ICommand CloseCommand { get; set; }

        public string Url {
            get => Get((string) null, "Url");
            set => Set(value, "Url");
        }
    }
} 
