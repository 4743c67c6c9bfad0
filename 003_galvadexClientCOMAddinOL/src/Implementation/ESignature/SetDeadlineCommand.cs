/*
 * Lets the user set or remove the e-signature deadline of a message attachment. It uses an expiry
 * date dialog, writes the result to the attachment, and sends it to the server with a PUT
 * SetESignatureDeadline request through the session client for the message's pellemex binding.
 */
using System;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using torvelia.Client.ToolbarUi.Utilities;
using galvadex.client.OL.OutlookToolbar.Wpf;
using RestSharp;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    /// <summary>
    /// Set Deadline Command - sets or removes the esignature deadline of an attachment
    /// </summary>
    public class SetDeadlineCommand : AsyncCommand
    {            
        private MailAttachment attachment;
        private SecureMessageViewModel message;

        public SetDeadlineCommand(SecureMessageViewModel message, MailAttachment attachment)
        {
            this.message = message;
            this.attachment = attachment;
        }
        
        public override async Task OnExecuteAsync(object arg)
        {
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(this.message.PenInfo.Binding);

            // When the binding's service settings disable deadlines, only an explanatory message
            // is shown and the attachment stays unchanged.
            if (message.PenInfo.Binding.ServiceSettings.EnableESignatureDeadline.Enabled == false)
            {
                ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.ESIGNATURE_DEADLINE.OFF_BODY],
                                        SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.ESIGNATURE_DEADLINE.OFF_TITLE]);

                return;
            }

            ExpiryDateForm dialog = new ExpiryDateForm();

            // The default is roughly two months ahead: 30 days forward, truncated to midnight,
            // then one calendar month more.
            DateTime val = DateTime.Now.AddDays(30).Date.AddMonths(1);
            // An existing deadline replaces the default so the dialog opens on the current value.
            if (attachment.Deadline != null)
            {
                val = (DateTime)attachment.Deadline;
            }

            var vm = new ExpiryDateViewModel(val);
            
            // The set command closes the dialog through the handler created for it; the remove
            // path relies on the dialog not returning true.
            CloseCommand setCmd = new CloseCommand(true);
            setCmd.CloseRequested += galvadex.client.OL.OutlookToolbar.Wpf.BasicCommand.CreateCloseHandler(dialog);
            
            vm.CloseCmd = setCmd;
            vm.SetCaption = SecMsgResources.Instance[SecMsgResourceKey.Pellemex.SET_DEADLINE];
            vm.RemoveCaption = SecMsgResources.Instance[SecMsgResourceKey.Pellemex.REMOVE_DEADLINE];
            
            dialog.DataContext = vm;



            // The client is fetched before the dialog is shown, so a failure here means the dialog
            // never appears.
            var sc = await session.GetClient();
            // Any result other than true, including a plain cancel, clears the deadline both
            // locally and on the server.
            if (dialog.ShowDialog() == true)
            {
                // GetDateAndTime is called for the local value and again for the request, so both
                // come from the same view model state.
                attachment.Deadline = vm.GetDateAndTime();

                await sc.ExecuteTaskAsync(new SetESignatureDeadline
                {
                    AttachmentGuid = attachment.AttachmentGuid,
                    ESignatureDeadline = vm.GetDateAndTime()
                }, Method.PUT);
            }
            else
            {
                attachment.Deadline = null;
                await sc.ExecuteTaskAsync(new SetESignatureDeadline
                {
                    AttachmentGuid = attachment.AttachmentGuid,
                    ESignatureDeadline = null
                }, Method.PUT);
            }
        }
    }    
}
