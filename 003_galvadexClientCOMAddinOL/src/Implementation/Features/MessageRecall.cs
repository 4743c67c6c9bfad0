/*
 * Shows the recall dialog for a secure message. It fetches the conversation from the service and
 * fills the view model with counts of what a recall would affect. It then wires two recall
 * commands and reports whether the dialog ended with a positive result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Recall;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using Microsoft.Office.Interop.Outlook;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.ViewModels;
using Exception = System.Exception;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    internal static class MessageRecall
    {
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        internal static async Task<bool> Recall(SecureMessageViewModel message)
        {
            var dialog = new RecallMessageForm();
            dialog.SetOwnerToMainWindow();

            var viewModel = new RecallMessageVm();
            var conversationGuid = message.ConversationGuid;
            // The conversation is requested with message, attachment and member summaries, so the
            // counts below all come from one response.
            var result = await (await message.GetClient()).ExecuteTaskAsync(new GetConversation
            {
                ConversationGuid = conversationGuid,
                ReturnAttachmentSummaries = true,
                ReturnMessageSummaries = true,
                ReturnConversationMembers = true
            }, CancellationToken.None, null);
            // Counts are turned into plain decimal strings; for example, 3 messages become "3".
            viewModel.MessagesToBeRecalled = result.Response.MessageSummaries.Count().ToString("D");
            // Attachment summaries are split by type. A summary of any other type counts toward
            // none of the three totals.
            viewModel.EsigDocsToBeRecalled = result.Response.AttachmentSummaries.Count(attachmentSummary => attachmentSummary.Type.EnumEquals(AttachmentTypeEnum.EsignDoc)).ToString("D");
            viewModel.SecureFilesToBeRecalled = result.Response.AttachmentSummaries.Count(attachmentSummary => attachmentSummary.Type.EnumEquals(AttachmentTypeEnum.AttachedFile)).ToString("D");
            viewModel.FoldersToBeRecalled = result.Response.AttachmentSummaries.Count(attachmentSummary => attachmentSummary.Type.EnumEquals(AttachmentTypeEnum.AttachedFolder)).ToString("D");

            // Each composite pairs a confirm-recall command with the message's refresh command.
            // The confirm-recall command also closes the dialog, and its flag is false here and
            // true below for the total recall.
            viewModel.RecallJustThisMessageCommand = new CompositeCommand
            {
                new ConfirmRecallMessageCommand(message, false, viewModel).ClosesForm(dialog),
                message.RefreshCommand
            };

            viewModel.TotalRecallCommand = new CompositeCommand
            {
                new ConfirmRecallMessageCommand(message, true, viewModel).ClosesForm(dialog),
                message.RefreshCommand
            };

            // Whether the two notes appear depends on registry and service settings, which
            // RecallPopup evaluates.
            viewModel.DisplayNoteOnRecallPopupDocumentsForApproval = RecallPopup.DisplayNoteOnRecallPopupDocumentsForApproval(message);
            viewModel.DisplayNoteOnRecallPopupFolders = RecallPopup.DisplayNoteOnRecallPopupFolders(message);

            dialog.DataContext = viewModel;

            // ShowDialog returns a nullable bool, so both false and null make this method return
            // false.
            return dialog.ShowDialog() == true;
        }
    }
}
