/*
 * Opens a preview of an attachment, either as an embedded review-and-sign page inside the add-in's
 * content pane or, for servers older than API 6.5.0, in an external browser. OnExecuteAsync first
 * checks IsAvailable, then marks the message Obsolete through the add-in runner while it looks up
 * the content pane, and restores the saved state in its finally block. It builds the preview URI
 * from a new session GUID, adding a download token for FYEO or confidential messages that carry an
 * unlock password. The sign and decline callbacks both re-fetch signatures through
 * SignatureUpdater and copy them into the view model on the UI thread before completing the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using NLog;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using RestSharp;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    public class ShowPreview2Command : AsyncCommand
    {
        /// <summary>
        /// One updater instance serves both the sign and the decline callback of the preview page.
        /// </summary>
        private readonly SignatureUpdater sigUpdater = new SignatureUpdater();
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly MailAttachment vm;
        private readonly SecureMessageViewModel msg;
        private readonly SecureAccountBinding binding;

        public ShowPreview2Command(SecureMessageViewModel message, MailAttachment viewModel)
        {
            vm = viewModel;
            msg = message;
            binding = message.Binding as SecureAccountBinding ?? SecureAccountBinding.FromKey(viewModel.BindingKey);
            // Because && binds tighter than ||, the command is available when the message is
            // unexpired and the attachment deadline has not passed, or when the message sender
            // equals the binding's portal user.
            IsAvailable = !msg.IsExpired && !vm.IsDeadlinePassed || msg?.Details.Sender == msg.Binding?.PortalUser;
        }

        /// <summary>
        /// With no message, msg stays null, so the state save and restore is skipped and the page
        /// tag is built from the portal and attachment GUIDs.
        /// </summary>
        public ShowPreview2Command(SecureAccountBinding binding, MailAttachment viewModel)
        {
            vm = viewModel;
            msg = null;
            this.binding = binding;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            // This return comes before the try, so the finally block does not run and the message
            // state is never touched.
            if (!IsAvailable)
            {
                AbstractDownloadAttachmentCommand.ShowNoAccess(msg, vm);
                return;
            }

            // Acts only as a placeholder; it is overwritten when a message exists, and the finally
            // block restores state only in that same case.
            var initialState = PelleMexState.Production;
            try
            {
                IContentViewPage contentPane = null;
                // The state change and the pane lookup run together through the runner, and their
                // results are captured in the outer locals.
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    if (msg != null)
                    {
                        initialState = msg.State;
                        msg.State = PelleMexState.Obsolete;
                    }
                    contentPane = AddinModule.FindContentPane(msg, false);
                });
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                var id = await session.GetNewSessionGuid();

                // The message's own client is preferred, and the session client is used only when
                // there is no message or it returns null.
                var client = (msg != null ? await msg.GetClient() : null) ?? await session.GetClient(true);
                string uri;
                // Servers at API 6.5.0 or newer get the embedded page, and older servers get
                // GetPreviewUri opened in the default browser.
                if (client.Status.TestApiVersion(6, 5, 0))
                {
                    // The stored unlock password is decrypted and exchanged for a download token,
                    // which is passed to GetPreviewUri65 in "D" format.
                    if ((msg?.Options?.IsFYEO == true || msg?.Options?.IsConfidential == true) & !string.IsNullOrEmpty(msg?.Options?.FyeoUnlockPassword))
                    {
                        var r = await client.ExecuteTaskAsync(new CreateAttachmentDownloadToken {AttachmentGuid = vm.AttachmentGuid, Password = CCryptoEngine.Decrypt(msg.Options.FyeoUnlockPassword.ToString())});
                        var downloadToken = r.Response.DownloadToken;
                        uri = vm.GetPreviewUri65(id.ToString("D"), true, downloadToken.ToString("D"));
                    }
                    else uri = vm.GetPreviewUri65(id.ToString("D"), true, null);
                    // For example, a message GUID gives a 32-hex-digit tag, and without a message
                    // the tag is two such strings joined by an underscore.
                    var tag = msg != null
                        ? $"{msg.MessageGuid:N}"
                        : $"{binding.PortalGuid:N}_{vm.AttachmentGuid:N}";
                    var page = new ReviewAndSignPage();
                    var esig = vm as ESignatureAttachmentViewModel;
                    // Show<bool> completes when src.SetResult is called, either by closing the
                    // page (true) or by one of the two callbacks.
                    await contentPane.Show<bool>(src =>
                        {
                            page.CloseCommand = new SimpleCommand(() =>
                            {
                                src.SetResult(true);
                            });
                            page.Start(uri, tag, "Preview", esig?.IsSigned, async () =>
                                {
                                    logger.Debug("Document signed");
                                    // If the fetch returns no response, the result is false and
                                    // the view model is left as it was.
                                    var r = await sigUpdater.UpdateSignatures(client, vm.AttachmentGuid, System.Threading.CancellationToken.None);
                                    if (r.Response == null)
                                    {
                                        src.SetResult(false);
                                        return;
                                    }

                                    // The view model is updated on the UI thread before the page
                                    // result is set, so waiting code sees the new signature data.
                                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                                    {
                                        sigUpdater.PopulateDocumentSignatures(msg, (ESignatureAttachmentViewModel) vm, r.Response);
                                    });

                                    src.SetResult(true);
                                },
                                async () =>
                                {
                                    // Declining takes the same steps as signing, and the resulting
                                    // decline date comes from the server's records, not from local
                                    // state.
                                    logger.Debug("Document declined");

                                    var r = await sigUpdater.UpdateSignatures(client, vm.AttachmentGuid, System.Threading.CancellationToken.None);
                                    if (r.Response == null) 
                                    {
                                        src.SetResult(false);
                                        return;
                                    }
                                    
                                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                                    {
                                        sigUpdater.PopulateDocumentSignatures(msg, (ESignatureAttachmentViewModel) vm, r.Response);
                                    });
                                    
                                    src.SetResult(true);
                                });
                            return page;
                        }, false, msg.Token);
                }
                else
                {
                    uri = vm.GetPreviewUri(id.ToString("D"));
                    COlUtils.OpenBrowser(uri);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, and the finally block still restores
                // the message state.
                logger.Error(e, "Show preview failed.");
            }
            finally
            {
                if (msg != null)
                    await AddinModule.CurrentInstance.Runner.Run(() => msg.State = initialState);
            }
        }
    }
}
