/*
 * Removes one attachment from a message being composed in three steps: from the view model list
 * that matches its kind, then on the server with a DELETE request, then by queueing a cancel
 * command for it on the attachment upload queue. The whole sequence runs inside the message's send
 * lock, and any exception is logged rather than passed on.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using SecMsg.ClientLib.Attachments.Queue;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Threading.Tasks;
using RestSharp;
using NLog;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    public class RemoveAttachmentCommand : AsyncCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private SecureMessageViewModel message;
        private MailAttachment attachment;

        public RemoveAttachmentCommand(SecureMessageViewModel vm, MailAttachment attachment)
        {
            this.message = vm;
            this.attachment = attachment;
        }

        public override async Task OnExecuteAsync(object parameter)
       {
            // The lock is held across all the awaits below and released when the block exits,
            // whether by return, completion or a caught exception.
            using (this.message.LockSend())
            {
                try
                {
                    // Removal from the local list comes first and is not undone if the server call
                    // later fails.
                    if (attachment is ESignatureAttachmentViewModel)
                    {
                        this.message.ESignatureDocuments.Remove((ESignatureAttachmentViewModel)attachment);
                    }
                    else if (attachment is FolderAttachmentViewModel)
                    {
                        this.message.Folders.Remove((FolderAttachmentViewModel)attachment);
                    }
                    else
                    {
                        this.message.Attachments.Remove(attachment);
                    }

                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.PenInfo.Binding);
                    var client = await session.GetClient();
                    // A pending pre-create task is awaited before the GUID is read; the view
                    // model's own GUID is used unless it is empty, in which case the one in
                    // NewMessageDetails is tried.
                    if (message?.NewMessageDetails?.PreCreateTask != null)
                        await message.NewMessageDetails.PreCreateTask;

                    var msgGuid = message.MessageGuid;
                    if (msgGuid == Guid.Empty)
                        msgGuid = message?.NewMessageDetails?.MessageGuid ?? Guid.Empty;
                    // With no GUID from either source the attachment is removed locally only; no
                    // DELETE and no cancel command are sent.
                    if (msgGuid == Guid.Empty)
                        return;

                    await client.ExecuteTaskAsync(new RemoveAttachment()
                    {
                        MessageGuid = msgGuid,
                        AttachmentGuid = attachment.AttachmentGuid
                    },Method.DELETE);

                    // Tell the queue to remove this last if its currently being handled;

                    QueueHandlerLauncher.Start();
                    // Reached only if the DELETE call did not throw; otherwise the catch below
                    // logs the error and no cancel is queued.
                    AddinModule.CurrentInstance.AttachmentQueues.Queue.WriteObject(new ClientServiceCommand()
                    {
                        UploadFile = new AttachmentQueueMessageData()
                        {
                            AttachmentGuid = attachment.AttachmentGuid,
                            Command = AttachmentQueueCommand.Cancel
                        }
                    });
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Removing attachment {attachment.AttachmentGuid} failed.");
                }
            }
        }
    }
}
