/*
 * Downloads a secure-message attachment to a local file for commands built on AsyncCommand. It
 * fetches the attachment metadata first, then the content chunk by chunk, or as one folder stream
 * for folder attachments. Progress reaches the attachment view model in two ways: a BytesWritten
 * handler on the EventStream that wraps the file updates BytesDownloaded, and the chunk loop
 * updates DownloadProgress.Progress. If the message has a unique FYEO password, the metadata
 * request carries it as a header, and folder downloads first trade the folder guid for a token.
 * Subclasses implement OnExecuteAsync and call DownloadAttachment, and ShowNoAccess supplies the
 * shared access-denied message.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using RestSharp;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using torvelia.Client.ToolbarUi.ViewModels;
using static torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules.ReadingMessageAttachments;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    public abstract class AbstractDownloadAttachmentCommand : AsyncCommand
    {
        private Logger logger = LogManager.GetCurrentClassLogger();

        protected AbstractDownloadAttachmentCommand()
        {
        }

        /// <summary>
        /// Re-declared abstract so each concrete command must supply its own execution.
        /// </summary>
        public abstract override Task OnExecuteAsync(object parameter);


        /// <summary>
        /// Creates or truncates the file at outpath and fills it with the attachment. On success
        /// IsDownloaded is set, and for non-folders FullPath points at the file. downloadType goes
        /// with every chunk request, and fileTypeIsPdf adds a PDF DownloadFileType to it.
        /// </summary>
        protected async Task DownloadAttachment(SecureMessageViewModel message, MailAttachment attachment, string outpath, AttachmentDownloadType downloadType = AttachmentDownloadType.Compose, bool fileTypeIsPdf = false)
        {
            try
            {
                SecureMessagingClient client = await message.GetClient();
                // The metadata response supplies the FileSize, ChunkCount and
                // OriginalFileExtension used below. The password header is added only when the
                // message has a unique FYEO password.
                var attResp = await client.ExecuteTaskAsync(new GetAttachment { AttachmentGuid = attachment.AttachmentGuid }, headers: UnlockPasswordIfNeeded(message));
                long downloaded = 0;

                using (FileStream f = new FileStream(outpath, FileMode.Create))
                {
                    using (EventStream es = new EventStream(f))
                    {
                        using (BinaryWriter wr = new BinaryWriter(es))
                        {
                            attachment.IsDownloading = true;
                            int offset = 0;
                            GetAttachmentResponse getAttResp = attResp.Response;

                            // Overwrites the shared downloaded counter with the count the stream
                            // reports, and caps BytesDownloaded at FileSize so a final chunk
                            // longer than the file never shows more bytes than the file holds.
                            es.BytesWritten += (s, e) =>
                            {
                                downloaded = e.BytesWritten;
                                if (downloaded > getAttResp.FileSize)
                                {
                                    attachment.BytesDownloaded = getAttResp.FileSize;
                                }
                                else
                                {
                                    attachment.BytesDownloaded = downloaded;
                                }
                            };

                            if (!attachment.IsFolder)
                            {
                                string orgExt = getAttResp.OriginalFileExtension.ToLower();
                                string outputExt = Path.GetExtension(outpath).ToLower();
                                // Gives both extensions a leading dot, so "PDF" and ".pdf" both
                                // end up as ".pdf".
                                orgExt = orgExt.StartsWith(".") ? orgExt : "." + orgExt;
                                outputExt = outputExt.StartsWith(".") ? outputExt : "." + outputExt;

                                int chunkCount = getAttResp.ChunkCount;

                                // Chunk numbers start at 1. An e-sign attachment ignores
                                // ChunkCount and keeps requesting chunks until the server answers
                                // with error 801, which is handled below.
                                for (int i = 1; i <= (attachment.IsEsign ? Int32.MaxValue : chunkCount); i++)
                                {
                                    byte[] chunk = null;

                                    try
                                    {
                                        if (fileTypeIsPdf)
                                        {
                                            chunk = await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachment.AttachmentGuid, ChunkNumber = i, DownloadFileType = AttachmentDownloadFileType.Pdf.ToString(), DownloadType = downloadType.ToString() });
                                        }
                                        else
                                        {
                                            chunk = await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachment.AttachmentGuid, ChunkNumber = i, DownloadType = downloadType.ToString() });
                                        }
                                    }
                                    catch (SecureMessagingServicesException x)
                                    {
                                        // For an e-sign attachment, error 801 ends the download
                                        // with progress set to full. Any other service error, or
                                        // 801 on a normal attachment, is rethrown to the outer
                                        // handler.
                                        if (x.Response.ErrorCode == "801" && attachment.IsEsign)
                                        {
                                            logger.Info("Reached last chunk.");
                                            attachment.DownloadProgress.Progress = 1;
                                            break;
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }

                                    offset += chunk.Length;
                                    wr.Write(chunk);
                                    downloaded += chunk.Length;
                                    //the ultimate chunk can be longer than FileSize (the rest is random bytes so the encryption does not set a pattern)
                                    if (downloaded > getAttResp.FileSize)
                                    {
                                        // Once downloaded exceeds FileSize the byte ratio would
                                        // pass 1, so progress switches to chunks done over
                                        // ChunkCount, e.g. 2 / 2 = 1 after the second of two
                                        // chunks. Otherwise it is downloaded / FileSize, e.g. 500
                                        // / 1000 = 0.5.
                                        attachment.DownloadProgress.Progress = (Convert.ToDouble(i)) / Convert.ToDouble(getAttResp.ChunkCount);
                                    }
                                    else
                                    {
                                        attachment.DownloadProgress.Progress = (Convert.ToDouble(downloaded)) / Convert.ToDouble(getAttResp.FileSize);
                                    }
                                }


                            }
                            else
                            {
                                // Folders skip the chunk loop and stream into the same
                                // EventStream, so BytesDownloaded still updates through the
                                // handler above.
                                await DownloadFolderAsync((FolderAttachmentViewModel)attachment, message, client, es);
                            }
                            // Reached only when no exception escaped. FullPath is left unset for
                            // folders.
                            attachment.IsDownloaded = true;
                            if (!attachment.IsFolder)
                            {
                                attachment.FullPath = outpath;
                            }
                            #pragma warning disable
                            // This task is not awaited: IsDownloading stays true for three seconds
                            // after the download finishes and is then cleared on a background
                            // task.
                            Task.Factory.StartNew(() =>
                            {
                                Thread.Sleep(TimeSpan.FromSeconds(3));
                                attachment.IsDownloading = false;
                            });
                            #pragma warning restore
                        }
                    }
                }
            }
            catch (SecureMessagingServicesException x)
            {
                // Only service exceptions show an error box and reset IsDownloading before being
                // rethrown. Other exception types pass through this method uncaught.
                ToolbarMessage.ShowMessage(x.Message, "Error", EMail2MsgBoxType.e2mOK);
                attachment.IsDownloading = false;
                throw;
            }            
        }

        /// <summary>
        /// Lazily yields one x-sm-password header holding the Base64 of the UTF-8 password, or
        /// nothing when the message has no unique FYEO password.
        /// </summary>
        private IEnumerable<Tuple<string, string>> UnlockPasswordIfNeeded(SecureMessageViewModel message)
        {
            if (!string.IsNullOrEmpty(message.Options.FYEOUniquePassword))
            {
                yield return Tuple.Create("x-sm-password", Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Options.FYEOUniquePassword)));
            }
        }

        /// <summary>
        /// Exchanges the folder guid for a download token, then streams the folder content into es.
        /// </summary>
        private async Task DownloadFolderAsync(FolderAttachmentViewModel attachment, SecureMessageViewModel message, SecureMessagingClient client, EventStream es)
        {
            SecureMessagingClientResult<GetDownloadFolderTokenResponse> resultToken;

            // For FYEO or confidential messages, the token request also carries a password: the
            // result of CCryptoEngine.Decrypt applied to the stored FyeoUnlockPassword.
            if (message?.Options?.IsFYEO == true || message?.Options?.IsConfidential == true)
            {
                resultToken = await client.ExecuteTaskAsync(new GetDownloadFolderToken { FolderGuid = attachment.AttachmentGuid, Password = CCryptoEngine.Decrypt(message.Options.FyeoUnlockPassword.ToString()) });
            }
            else
            {
                resultToken = await client.ExecuteTaskAsync(new GetDownloadFolderToken { FolderGuid = attachment.AttachmentGuid });
            }

            if (resultToken != null)
            {
                // Turns an error ResponseStatus into an exception before the token is read.
                SecMsg.ClientLib.SecureMessagingRestClient.ThrowIfErrors(resultToken.Response.ResponseStatus, null, null);
            }

            string token = resultToken.Response.Token;

            // An empty token is logged, and the method returns without writing anything to the
            // stream.
            if (string.IsNullOrEmpty(token))
            {
                logger.Error("Token for download folder {0} is null or empty", attachment.AttachmentGuid);
                return;
            }

            await client.ExecuteTaskStream(new DownloadFolder { Token = token }, es);
        }

        /// <summary>
        /// E-signature attachments get their own no-access text. The message body is looked up with
        /// a "*"-prefixed key, while the title uses the bare key.
        /// </summary>
        public static void ShowNoAccess(SecureMessageViewModel message, MailAttachment attachment)
        {
            if (attachment is ESignatureAttachmentViewModel)
            {
                ToolbarMessage.ShowMessage(SecMsgResources.Instance["*" + SecMsgResourceKey.Pellemex.ESIGN_NO_ACCESS],
                    SecMsgResources.Instance[SecMsgResourceKey.Pellemex.ESIGN_NO_ACCESS_TITLE], EMail2MsgBoxType.e2mOK);
            }
            else
            {
                ToolbarMessage.ShowMessage(SecMsgResources.Instance["*" + SecMsgResourceKey.Pellemex.ATTACHMENT_NO_ACCESS],
                    SecMsgResources.Instance[SecMsgResourceKey.Pellemex.ATTACHMENT_NO_ACCESS_TITLE], EMail2MsgBoxType.e2mOK);
            }
        }
    }
}
