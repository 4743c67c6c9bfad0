/*
 * Opens the expiry form modally, seeded with the message's expiry date or, when none is set, 17:00
 * thirty days from today. Only the form's close command gives the true result that stores the
 * picked date and marks expiry set. Any other close clears IsExpirySet.
 */
using System;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.ViewModels;

namespace torvelia.Client.ToolbarUi.Commands
{
    /// <summary>
    /// Lets the user pick the message's expiry date; closing the form other than by setting the
    /// date removes the expiry.
    /// </summary>
    public class OpenExpiryFormCommand : BasicCommand
    {
        private readonly SecureMessageViewModel message;

        public OpenExpiryFormCommand(SecureMessageViewModel message)
        {
            this.message = message;
        }

        public override void OnExecute(object parameter)
        {
            var options = message.Options;
            var dialog = new ExpiryDateForm();
            var vm = new ExpiryDateViewModel(options.ExpiryDate ?? DateTime.Now.AddDays(30).Date.AddHours(17));
            var closeCmd = new CloseCommand(true);
            // The handler closes the dialog with the command's true result, so ShowDialog returns
            // true only when the date is confirmed.
            closeCmd.CloseRequested += CreateCloseHandler(dialog);
            vm.CloseCmd = closeCmd;
            dialog.DataContext = vm;

            if (dialog.ShowDialog() == true)
            {
                options.ExpiryDate = vm.GetDateAndTime();
                options.IsExpirySet = true;
            }
            else
            {
                // ExpiryDate itself is kept; only the flag is cleared.
                options.IsExpirySet = false;
            }
        }
    }
}
