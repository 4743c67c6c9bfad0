/*
 * Holds the accounts dialog's state for binding. Every property except Activations goes through
 * ViewModelBase's Get and Set, defaulting to no selection, not deletable and logout visible. The
 * five commands are assigned by the code that builds the dialog.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// The accounts dialog: the activated accounts, the one selected, and what can be done to it.
    /// </summary>
    public class AccountsList : ViewModelBase
    {
        public AccountsList()
        {
            Activations = new ObservableCollection<PenInformation>();
        }

        /// <summary>
        /// The private setter keeps one collection for the view model's life, so callers change its
        /// items rather than replace it.
        /// </summary>
        public ObservableCollection<PenInformation> Activations { get; private set; }
        public PenInformation SelectedActivation { get => Get<PenInformation>(null); set => Set(value); }
        public bool IsDeletable { get => Get(false); set => Set(value); }
        public bool IsLogoutVisible { get => Get(true); set => Set(value); }

        public ICommand DeleteCommand { get => Get<ICommand>(); set => Set(value); }
        public ICommand ClearSmtpListCommand { get => Get<ICommand>(); set => Set(value); }
        public ICommand BlockCommand { get => Get<ICommand>(); set => Set(value); }
        public ICommand SetDefaultCommand { get => Get<ICommand>(); set => Set(value); }
        public ICommand LogoutCommand { get => Get<ICommand>(); set => Set(value); }
    }
}
