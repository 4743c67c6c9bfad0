/*
 * Runs the e-signature design flow for one attachment of a secure message. It first records the
 * message's state and disables it, then finds the message's content pane through the add-in
 * runner. Next it rejects attachments without design support, saves the draft, and rejects
 * non-designable files and messages with no To recipients. It then fetches a new session guid and
 * shows the design page in the content pane until that page is closed. Afterwards it reloads the
 * attachment's in-place signatures from the server. Any failure is logged instead of rethrown.
 */
using torvelia.Client.ToolbarUi;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Esignature;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Exception = System.Exception;
using MailAttachment = torvelia.Client.ToolbarUi.MailAttachment;
using SecMsg.ClientLib;
using System.IO.Packaging;
using Microsoft.Win32;
using RestSharp;
using CAttachment = torvelia.Client.ToolbarUi.MailAttachment;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    /// <summary>
    /// Underlying command between Esignature event, strongly tied to the CAttachment binding
    /// </summary>
    internal class EsigDesignCommand : AsyncCommand
    {
        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private readonly MailAttachment attachment;

        private SecureMessageViewModel message;

        private readonly CActivation activation;

        private bool isDesignAvailable = true;

        public EsigDesignCommand(SecureMessageViewModel message, MailAttachment attachment, CActivation activation)
        {
            this.message = message;
            this.attachment = attachment;
            this.activation = activation;
            var esigAttach = attachment as ESignatureAttachmentViewModel;
            // Only an ESignatureAttachmentViewModel can report design support, so a plain
            // MailAttachment always falls into the unsupported-file message below.
            this.isDesignAvailable = esigAttach != null ? esigAttach.IsDesignAvailable : false;
        }

        /// <summary>
        /// Disables the pellemex for the whole run and always restores its prior state in the
        /// finally block, even on early return or failure.
        /// </summary>
        public override async Task OnExecuteAsync(object arg)
        {
            // Draft is what the finally block restores if the runner lambda fails before reading
            // the real state.
            var initialState = PelleMexState.Draft;
            try
            {
                IContentViewPage contentPane = null;
                // Reading and changing the state and looking up the pane go through the runner, as
                // does the restore in the finally block.
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    initialState = this.message.State;
                    this.message.State = PelleMexState.Disabled;
                    contentPane = AddinModule.FindContentPane(this.message, true);
                });

                if (!isDesignAvailable)
                {
                    // GetExtension keeps the dot and returns null only for a null path; for
                    // example, "Report.PDF" gives ".pdf" here.
                    string fileType = Path.GetExtension(attachment.FullPath)?.ToLower();

                    if (fileType == null)
                        fileType = "unknown";

                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.PREFIX_CONTENT] + fileType + SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.POSTFIX_CONTENT],
                                                SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.TITLE]);

                    return;
                }

                // The draft save is bounded by a 30-second cancellation timeout.
                var saveCancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                await this.message.ExtractAndSave(saveCancellationToken.Token);

                var attach = attachment as ESignatureAttachmentViewModel;                
                if (!attach.IsDesignable)
                {
                    // Unlike the first check, this drops the leading dot and upper-cases the
                    // extension, and the resource text is joined with spaces; for example,
                    // "contract.docx" yields " DOCX ".
                    string fileTypeCapital = Path.GetExtension(attach.FullPath).Substring(1).ToUpper();
                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.PREFIX_CONTENT] + " " + fileTypeCapital + " " + SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.POSTFIX_CONTENT],
                                                 SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.TITLE]);

                    return;
                }

                // Only the To list is checked, so recipients in Cc alone still trigger this error.
                if (message.NewMessageDetails.To.Count == 0)
                {
                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.NO_RECIPIENTS_ERROR.MESSAGE],
                                                SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.DESIGN.NO_RECIPIENTS_ERROR.TITLE]);

                    return;
                }

                // The pellemex binding wins when present; otherwise the message's own binding
                // selects the session and service settings.
                var binding = this.message.PenInfo?.Binding ?? this.message.Binding;
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                // A fresh session guid is requested for each run and embedded in the design URI
                // below.
                Guid sessionGuid = await session.GetNewSessionGuid(CancellationToken.None);

                var serviceSettings = binding.ServiceSettings;
                string serviceUrl = serviceSettings.WebAppLink;

                var designPage = new DesignEsignaturePage();
                // The await lasts until the page's close command completes the source with true,
                // so signature retrieval only happens after the user leaves the designer.
                await contentPane.Show<bool>(source =>
                {
                    // The binding is cast to SecureAccountBinding to get its key, so another
                    // binding type would throw here and be logged by the catch.
                    designPage.Start(attachment.GetEsigDesignUri(serviceUrl, message.NewMessageDetails.MessageGuid, sessionGuid),
                                        ((SecureAccountBinding)binding).GetKey(),
                                      attachment.DisplayName);

                    designPage.CloseCommand = new SimpleCommand(() => source.SetResult(true));

                    return designPage;
                }, false, message.Token);                

                // The message's own client is preferred, and the session client is used only when
                // it returns null.
                var client = await message.GetClient();
                if (client == null)
                    client = await session.GetClient();

                var eSigs = await client.ExecuteTaskAsync(new GetDraftESignatures
                                                                    {
                                                                        AttachmentGuid = attachment.AttachmentGuid
                                                                    });
                // The server's draft signatures replace the attachment's in-place signature list
                // wholesale.
                attachment.InPlaceSignatures = eSigs.Response.Signatures;
            }
            catch (Exception exc)
            {
                // Validation exits and errors both pass through the finally block, so the state is
                // restored either way.
                logger.Error(exc, "EsigDesign failed.");
            }
            finally
            {
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    if(this.message != null)
                        this.message.State = initialState;
                });
            }
        }
    }
}
