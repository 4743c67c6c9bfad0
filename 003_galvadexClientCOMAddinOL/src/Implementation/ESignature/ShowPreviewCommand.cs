/*
 * Opens a preview of a secure attachment, either for a message or, through the second constructor,
 * for an attachment known only by its account binding. For servers at API 6.5.0 or later it builds
 * a preview address, adding a download token for FYEO or confidential messages. It shows that
 * address in ReviewAndSignForm, whose signing callback refreshes the document's signatures through
 * SignatureUpdater. Older servers get the preview opened in the browser. Failures are logged and
 * not rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using NLog;
using RestSharp;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    internal class ShowPreviewCommand : galvadex.client.OL.OutlookToolbar.Wpf.AsyncCommand
    {
        private readonly MailAttachment vm;
        private readonly SecureMessageViewModel msg;
        private readonly SecureAccountBinding binding;
        /// <summary>
        /// One updater per command, used by the signing callback once the form reports a signature.
        /// </summary>
        private readonly SignatureUpdater sigUpdater = new SignatureUpdater();

        public ShowPreviewCommand(SecureMessageViewModel message, MailAttachment viewModel)
        {
            this.vm = viewModel;
            this.msg = message;
            // The message's own binding is used when it is a SecureAccountBinding. Otherwise one
            // is rebuilt from the attachment's BindingKey.
            this.binding = message.Binding as SecureAccountBinding ?? SecureAccountBinding.FromKey(viewModel.BindingKey);
        }

        public ShowPreviewCommand(SecureAccountBinding binding, MailAttachment viewModel)
        {
            this.vm = viewModel;
            this.msg = null;
            this.binding = binding;
        }

        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public override async Task OnExecuteAsync(object arg)
        {
            // An expired message or a passed deadline blocks everyone but the sender. With no
            // message, both sides of the sender comparison are null and equal, so this check never
            // blocks.
            if ((msg?.IsExpired == true || vm.IsDeadlinePassed) && msg?.Details.Sender != msg?.Binding?.PortalUser)
            {
                AbstractDownloadAttachmentCommand.ShowNoAccess(msg, vm);
                return;
            }

            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                // A fresh session Guid is taken for each preview and embedded in its address.
                var sessionGuid = await session.GetNewSessionGuid();
                var client = await session.GetClient();

                string uri;
                if (client.Status.TestApiVersion(6, 5, 0))
                {
                    if (msg?.Options?.IsFYEO == true || msg?.Options?.IsConfidential == true)
                    {
                        // Protected messages need a download token before the preview can load. It
                        // is requested with the decrypted FYEO unlock password.
                        var getToken = await client.ExecuteTaskAsync(new CreateAttachmentDownloadToken
                        {
                            AttachmentGuid = vm.AttachmentGuid,
                            Password = CCryptoEngine.Decrypt(msg.Options.FyeoUnlockPassword.ToString())
                        }, Method.POST);

                        var dlToken = getToken.Response.DownloadToken;
                        uri = vm.GetPreviewUri65(sessionGuid.ToString("D"), withDLToken: true, dlToken: dlToken.ToString("D"));
                    }
                    else
                    {
                        uri = vm.GetPreviewUri65(sessionGuid.ToString("D"), withDLToken: true);
                    }

                    // The cache key is the message Guid in N format. Without a message it is the
                    // portal Guid and the attachment Guid joined by an underscore.
                    var cacheId = msg?.MessageGuid.ToString("N") ?? $"{binding.PortalGuid:N}_{vm.AttachmentGuid:N}";

                    // IsSigned is passed only for e-signature documents; other attachments pass
                    // null.
                    ReviewAndSignForm.ShowModal(uri, cacheId, Path.GetFileName(vm.FullPath), (vm as ESignatureAttachmentViewModel)?.IsSigned, onEsigSigned: async () =>
                    {
                        logger.Debug("Document signed");
                        var response = await sigUpdater.UpdateSignatures(client, this.vm.AttachmentGuid, System.Threading.CancellationToken.None);
                        // Without a signature response the document is left unchanged.
                        if (response.Response == null)
                        {
                            return;
                        }

                        await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                        {
                            // Here the view model is cast to ESignatureAttachmentViewModel, and
                            // signatures are written on the UI thread because they are bound to
                            // it. A preview opened without a message has no signer to compare
                            // with, so its document is not refreshed.
                            if (this.msg != null)
                                sigUpdater.PopulateDocumentSignatures(this.msg, (ESignatureAttachmentViewModel)this.vm, response.Response);
                        });
                    });
                }
                else
                {
                    // Servers older than 6.5.0 use the older preview address, without a download
                    // token, opened in the browser.
                    uri = vm.GetPreviewUri(sessionGuid.ToString("D"));
                    COlUtils.OpenBrowser(uri, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Show preview failed.");
            }
        }
    }
}
