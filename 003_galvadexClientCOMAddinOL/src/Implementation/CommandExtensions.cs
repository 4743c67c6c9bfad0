using System.Windows.Input;

namespace galvadex.Client.COMAddin.OL.Implementation
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Runs the command from code as a click would: only when it can execute with the
        /// parameter. Returns whether it ran.
        /// </summary>
        public static bool Automate(this ICommand command, object parameter)
        {
            if (command == null || !command.CanExecute(parameter))
            {
                return false;
            }
            command.Execute(parameter);
            return true;
        }
    }
}
