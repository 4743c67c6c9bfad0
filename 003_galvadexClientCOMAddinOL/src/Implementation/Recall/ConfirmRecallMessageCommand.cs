/*
 * Sends a recall for one secure message once the user confirms: it gets the message's client,
 * sends a RecallMessage carrying the reason from the recall view model, then asks its view to
 * close with a true result. SingleRecall is sent as the negation of isTotal, and attachment
 * unsharing is always requested.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Recall
{
    public class ConfirmRecallMessageCommand : AsyncCommand
    {
        private SecureMessageViewModel message;
        private bool isTotal;
        private RecallMessageVm recallMessageVm;

        public ConfirmRecallMessageCommand(SecureMessageViewModel message, bool isTotal, RecallMessageVm recallMessageVm)
        {
            this.message = message;
            this.isTotal = isTotal;
            this.recallMessageVm = recallMessageVm;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            var client = await message.GetClient();
            await client.ExecuteTaskAsync(new RecallMessage()
            {
                MessageGuid = this.message.MessageGuid,
                RecallReason = recallMessageVm.Reason,
                SingleRecall = !isTotal,
                UnshareAttachments = true
            });

            // Reached only after the request finishes; if the request throws, the close request is
            // skipped.
            this.RaiseCloseRequested(true);
        }
    }
}
