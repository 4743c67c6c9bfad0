/*
 * Holds invitee strings plus confirm and cancel commands, all stored through Get and Set by
 * property name.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class InviteNewUsersViewModel : ViewModelBase {
        public ObservableCollection<string> Invitees {
            get => Get((ObservableCollection<string>) null, "Invitees");
            set => Set(value, "Invitees");
        }

        public ICommand ConfirmCommand {
            get => Get((ICommand) null, "ConfirmCommand");
            set => Set(value, "ConfirmCommand");
        }

        public ICommand CancelCommand {
            get => Get((ICommand)null, "CancelCommand");
            set => Set(value, "CancelCommand");
        }

        /// <summary>
        /// Invitees starts as an empty collection, while both commands read null until assigned.
        /// </summary>
        public InviteNewUsersViewModel() {
            this.Invitees = new ObservableCollection<string>();
        }
    }
} 
