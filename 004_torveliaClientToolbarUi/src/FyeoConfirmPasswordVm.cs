/*
 * Holds the two typed eyes-only passwords and the page's error flags. The caller-set
 * ConfirmCommand and CancelCommand decide whether to accept a password and store it in
 * ConfirmedPassword. Editing either password clears both error flags, so an error stays visible
 * only until the next change.
 */
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// The eyes-only password typed twice; ConfirmedPassword holds it once both agree.
    /// </summary>
    public class FyeoConfirmPasswordVm : ViewModelBase
    {
        public string ConfirmationMessage { get => Get<string>(null); set => Set(value); }
        public string ConfirmationTitle { get => Get<string>(null); set => Set(value); }
        public string ConfirmButtonCaption { get => Get<string>(null); set => Set(value); }
        public string Password { get => Get(""); set { Set(value); ClearErrors(); } }
        public string ConfirmPassword { get => Get(""); set { Set(value); ClearErrors(); } }
        public string ConfirmedPassword { get => Get<string>(null); set => Set(value); }
        /// <summary>
        /// Plain string equality: two empty passwords count as a match, so emptiness has to be
        /// checked separately, which ShowEmptyError reports.
        /// </summary>
        public bool IsMatch => Password == ConfirmPassword;
        public bool ShowEmptyError { get => Get(false); set => Set(value); }
        public bool ShowError { get => Get(false); set => Set(value); }
        public ICommand ConfirmCommand { get => Get<ICommand>(); set => Set(value); }
        public ICommand CancelCommand { get => Get<ICommand>(); set => Set(value); }

        private void ClearErrors()
        {
            ShowEmptyError = false;
            ShowError = false;
        }
    }
}
