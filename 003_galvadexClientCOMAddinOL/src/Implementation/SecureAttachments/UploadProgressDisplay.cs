/*
 * Receives upload callbacks keyed by file GUID and applies them to every matching plain or
 * e-signature attachment in messages currently being edited, making the property changes through
 * the add-in runner's UI-thread call.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using NLog;
using SecMsg.ClientLib.Attachments.Queue;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    class UploadProgressDisplay : IClientService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();


        public Tuple<string, string> ResetSession(string bindingKey)
        {
            SecureAccountBinding binding = SecureAccountBinding.FromKey(bindingKey);

            string oldKey = null;
            // Both items of the returned pair are always null.
            return Tuple.Create(default(string), oldKey);
        }

        public async void ShowFailed(Guid fileGuid)
        {
            // The query is lazy, so the message list is read when the foreach runs inside the
            // UI-thread callback, not here.
            var attachments = SecureMessageViewModel.All
                .Where(sm => sm.IsEditing)
                .SelectMany(sm => sm.Attachments.Concat<MailAttachment>(sm.ESignatureDocuments).Where(a => a.AttachmentGuid == fileGuid))
                .Select(e => e);
            

            await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                foreach (var att in attachments)
                {
                    att.IsFailed = true;
                }
            });
        }

        public async void ShowProgress(Guid fileGuid, long bytesUploaded)
        {
            var attachments = SecureMessageViewModel.All
                .Where(sm => sm.IsEditing)
                .SelectMany(sm => sm.Attachments.Concat<MailAttachment>(sm.ESignatureDocuments).Where(a => a.AttachmentGuid == fileGuid))
                .Select(e => e);
            await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                foreach (var att in attachments)
                {
                    att.AttachmentStatus = AttachmentStatusEnum.ReadyForUpload;

                    att.IsUploading = true;
                    // Only larger byte counts are applied, so late or repeated reports never move
                    // progress back. E.g. with Size 1000, reports of 400, 300 and 1000 store 400,
                    // skip 300, then store 1000 and mark the upload done.
                    if (bytesUploaded > att.BytesUploaded)
                    {
                        att.BytesUploaded = bytesUploaded;

                        // Complete
                        if (att.Size <= bytesUploaded)
                        {
                            att.IsUploaded = true;
                            att.IsUploading = false;
                            att.AttachmentStatus = AttachmentStatusEnum.Normal;
                        }
                    }
                }
            });
        }
    }
}
