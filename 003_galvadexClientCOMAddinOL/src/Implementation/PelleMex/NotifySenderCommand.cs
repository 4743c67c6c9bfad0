/*
 * Opens a new Outlook mail draft to the sender of the secure message, with a localized subject and
 * HTML body, and shows it without sending it.
 */
using System.Linq;
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using ctResources = torvelia.Client.ToolbarUi.Resources;
using resources = torvelia.Client.ToolbarUi.Resources.SecMsgResources;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    public class NotifySenderCommand : BasicCommand
    {
        private readonly SecureMessageViewModel vm;

        public NotifySenderCommand(SecureMessageViewModel vm)
        {
            this.vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            MailItem message = AddinModule.CurrentInstance.outlookApp.CreateItem(OlItemType.olMailItem);
            message.Subject = string.Format(resources.Instance[ctResources.SecMsgAddinResourceKey.PelleMex.NotifySenderMessageSubject], vm.Subject);
            message.To = vm.FromParticipant.EmailAddress;
            // The first slot gets the email of the first participant whose RecipientType is "FR:",
            // or "User" if there is none. The second gets the pen name in single quotes, or
            // 'secure messaging' when no pen info exists.
            message.HTMLBody = string.Format(resources.Instance[ctResources.SecMsgAddinResourceKey.PelleMex.NotifySenderMessageBody],
                vm.Participants.FirstOrDefault(p => p.RecipientType == "FR:")?.EmailAddress ?? "User",
                "'" + (vm?.PenInfo?.Name ?? "secure messaging") + "'");
            message.Display();
        }
    }
}
