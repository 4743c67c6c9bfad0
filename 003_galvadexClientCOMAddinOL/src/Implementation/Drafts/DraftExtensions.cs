/*
 * Extension methods that copy a composed draft into the secure messaging service and read it back.
 * ExtractAndSave copies the body and recipients from the Outlook item into NewMessageDetails, then
 * SaveMessage sends them with the message options as a PUT request. LoadDraft fetches the stored
 * record without its body and rejects a draft that was already sent. Both need a MessageGuid.
 * SaveMessage waits for a pending pre-create task to supply one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using NLog;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace galvadex.Client.COMAddin.OL.Implementation.Drafts
{
    public static class DraftExtensions
    {
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Without a binding on the pen nothing is extracted or saved. Extraction runs first so the
        /// save carries the current body and recipients.
        /// </summary>
        public static async Task ExtractAndSave(this SecureMessageViewModel message, CancellationToken token)
        {
            var binding = message.PenInfo?.Binding;
            if (binding != null)
            {
                var client = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding).GetClient();
                ExtractBodyAndRecipients(message);
                await SaveMessage(client, message, token);
                logger.Info($"Saved changes to message. {message?.NewMessageDetails?.MessageGuid}");
            }
        }

        /// <summary>
        /// Writes into message.NewMessageDetails and returns whether the body was HTML;
        /// ExtractAndSave ignores this flag. The mail item is only used inside the using block,
        /// because the container is disposed when it ends.
        /// </summary>
        public static bool ExtractBodyAndRecipients(this SecureMessageViewModel message)
        {
            bool isHtml;

            using (var cc = new CComContainer())
            {
                var mo = message.GetMailItem(cc);
                MessageExtractor.ExtractBodyInto(mo, message.NewMessageDetails, out isHtml);
                MessageExtractor.ExtractRecipientsInto(mo, message.NewMessageDetails);
            }

            return isHtml;
        }

        public static async Task<SaveMessageResponse> SaveMessage(this SecureMessagingClient client, SecureMessageViewModel message, CancellationToken token = default)
        {
            var nmd = message.NewMessageDetails;
            var mo = message.Options;

            var mGuid = nmd.MessageGuid;

            // A draft whose server record is still being created has an empty Guid. Awaiting
            // PreCreateTask lets the Guid be filled in before it is read again.
            if (mGuid == default(Guid) && nmd.PreCreateTask != null)
            {
                await nmd.PreCreateTask;
                mGuid = nmd.MessageGuid;
            }

            // With no Guid even after that, nothing is sent and the caller gets null.
            if (mGuid == default) { return null; }

            // The body is HTML-encoded. Expiry fields go out only when an expiry is set, with the
            // group fixed to Custom. FYEO wins over confidential: IsFYEO gives UniquePassword,
            // IsConfidential alone gives AccountPassword, and neither gives Disabled.
            var response = await client.ExecuteTaskAsync(new SaveMessage
            {
                MessageGuid = nmd.MessageGuid,
                To = nmd.To,
                Cc = nmd.Cc,
                Bcc = nmd.Bcc,
                Body = HttpUtility.HtmlEncode(nmd.Body),
                BodyFormat = nmd.Format.ToString(),
                ExpiryDate = mo.IsExpirySet ? mo.ExpiryDate : null,
                ExpiryGroup = mo.IsExpirySet ? MessageExpiryGroupEnum.Custom.ToString() : null,
                MessageOptions = new MessageOptions
                {
                    AllowForward = mo.AllowForward,
                    AllowReply = mo.AllowReply,
                    AllowTracking = mo.AllowTracking,
                    FYEOType = mo.IsFYEO ? "UniquePassword" : mo.IsConfidential ? "AccountPassword" : "Disabled",
                    ShareTracking = mo.ShareTracking
                },
                Subject = nmd.Subject
            }, Method.PUT, token);

            return response.Response;
        }

        public static async Task<GetMessageResponse> LoadDraft(this SecureMessagingClient client, SecureMessageViewModel message, CancellationToken token)
        {
            if (message.NewMessageDetails.MessageGuid == default)
            {
                logger.Warn("LoadDraft aborting call due to default Guid value for MessageGuid");
                return null;
            }

            // RetrieveBody is false, so only metadata such as the status is fetched.
            GetMessageResponse draft = (await client.ExecuteTaskAsync(new GetMessage { MessageGuid = message.NewMessageDetails.MessageGuid, RetrieveBody = false }, token: token)).Response;

            // A sent message must not be edited as a draft. The error carries the AlreadySent
            // toolbar code as a decimal string so callers can tell it apart.
            if (draft.Status.EnumEquals(MessageStatusEnum.Sent))
            {
                throw new SecureMessagingServicesException(new ServiceStack.ResponseStatus(((int)ToolbarErrorCodes.AlreadySent).ToString("D"),
                    $"Message {message.NewMessageDetails.MessageGuid} was already sent."));
            }

            return draft;
        }
    }
}
