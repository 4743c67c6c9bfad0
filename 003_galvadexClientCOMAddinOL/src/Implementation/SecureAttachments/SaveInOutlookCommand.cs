/*
 * Downloads a secure attachment into a temporary folder in numbered chunks, then adds the file to
 * the Outlook mail item as a normal attachment and deletes a placeholder attachment named after it
 * with ".txt" appended. The flow runs GetMenuInfo to locate the attachment, IsAlreadyDownloaded to
 * skip work when the mail item already holds a file of that name, the chunk download that drives
 * the progress properties, and SaveToOutlook, which is started without being awaited. Errors at
 * each stage are logged.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using static torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules.ReadingMessageAttachments;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using Microsoft.Office.Interop.Outlook;
using NLog;
using RestSharp;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _MailItem = Microsoft.Office.Interop.Outlook._MailItem;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    public class SaveInOutlookCommand : AsyncCommand
    {
        private readonly MailAttachment attachment;
        private readonly SecureMessageViewModel message;
        private Logger logger = LogManager.GetCurrentClassLogger();

        public SaveInOutlookCommand(SecureMessageViewModel message, MailAttachment attachment)
        {
            this.attachment = attachment;
            this.message = message;
        }

        /// <summary>
        /// Searches plain attachments first, then e-signature documents, by AttachmentGuid; returns
        /// null when the GUID is in neither list.
        /// </summary>
        private MenuInfo GetMenuInfo()
        {
            // Ugly workaround for sloppy object model.
            var mailAttachment = message.Attachments.FirstOrDefault(att => att.AttachmentGuid == attachment.AttachmentGuid)
                ?? (MailAttachment)message.ESignatureDocuments.FirstOrDefault(e => e.AttachmentGuid == attachment.AttachmentGuid);
            if (mailAttachment == null)
                return null;
            var attachmentInfo = mailAttachment.AttachmentInfo;
            return new MenuInfo()
            {
                attachment = mailAttachment,
                attachmentInfo = attachmentInfo
            };
        }

        public override async Task OnExecuteAsync(object parameter)
        {
            try
            {
                var inf = GetMenuInfo();
                // Path.GetFileName keeps only the file-name part of the display name, so the file
                // lands directly in the new temp folder.
                var outpath = Path.Combine(CfsHelper.CreateTempFolder(), Path.GetFileName(inf.attachment.DisplayName));
                using (var cc = new CComContainer())
                {
                    _MailItem mailItem = message.GetMailItem(cc);

                    // File names are compared exactly, including case, so an attachment already
                    // added under the same name stops the command before any download.
                    if (IsAlreadyDownloaded(mailItem, inf.attachment.DisplayName))
                    {
                        logger.Debug("Attachment {0} already downloaded.", inf.attachment.DisplayName);
                        return;
                    }

                    var client = await message.GetClient();
                    // This first call returns the metadata, the chunk count and file size, that
                    // drive the loop below.
                    var res = await client.ExecuteTaskAsync<GetAttachmentResponse>(new GetAttachment() { AttachmentGuid = attachment.AttachmentGuid },Method.GET);

                    var getAttResp = res.Response;

                    long downloaded = 0;

                    using (FileStream f = new FileStream(outpath, FileMode.Create))
                    {
                        attachment.IsDownloading = true;
                        int offset = 0;
                        // Chunk numbers run from 1 to ChunkCount inclusive and are fetched and
                        // written one after another in order.
                        for (int i = 1; i <= getAttResp.ChunkCount; i++)
                        {
                            byte[] bytes = await client.ExecuteTaskAsyncRaw<DownloadAttachmentChunkResponse>(new DownloadAttachmentChunk()
                            {
                                AttachmentGuid = attachment.AttachmentGuid,
                                ChunkNumber = i,
                            },Method.GET);

                            await Task.Factory.FromAsync(f.BeginWrite, f.EndWrite, bytes, 0, bytes.Length,null, TaskCreationOptions.None);

                            offset += bytes.Length;
                            downloaded += bytes.Length;
                            // Once the bytes received exceed the reported FileSize, progress
                            // switches to a share of attachment.Size: chunk 2 of 4 with Size 1000
                            // gives 500, and the final chunk gives exactly Size.
                            if (downloaded > getAttResp.FileSize)
                            {
                                attachment.BytesDownloaded = i == getAttResp.ChunkCount ? attachment.Size : Convert.ToInt64((Convert.ToDouble(i) / Convert.ToDouble(getAttResp.ChunkCount)) * Convert.ToDouble(attachment.Size));
                            }
                            else
                            {
                                attachment.BytesDownloaded = downloaded;
                            }
                        }
                        attachment.IsDownloaded = true;
                        attachment.FullPath = outpath; // Visibility is a problem for Outlook Plugin.

                        // Not awaited: IsDownloading is cleared on a background task about three
                        // seconds after the last chunk, possibly after this method has already
                        // returned.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
                            attachment.IsDownloading = false;
                        });
                    }
                }
                // SaveToOutlook is async void, so this call returns at once and its failures are
                // handled inside it, not by the catch below.
                SaveToOutlook(inf.attachment.OutlookMailItemId, outpath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private bool IsAlreadyDownloaded(_MailItem mailItem, string fileName)
        {
            using (var cc = new CComContainer())
            {
                return cc.AddRange(cc.Add(mailItem.Attachments)).Any(att => att.FileName == fileName);
            }
        }

        /// <summary>
        /// Looks up a placeholder whose name equals the display name plus ".txt", ignoring case,
        /// then adds the downloaded file; the placeholder is deleted only after the add succeeds.
        /// If the add throws, the file-too-big message is shown instead.
        /// </summary>
        private async void SaveToOutlook(string mailItemId, string fullPath)
        {
            await Task.Run(() =>
            {
                try
                {
                    AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                    {
                        using (var cc = new CComContainer())
                        {
                            // Use referenced mailItem instead of fresh one.
                            _MailItem mailItem = message.GetMailItem(cc);
                            var existingAttachment =
                            cc.AddRange(mailItem.Attachments).FirstOrDefault(a => a.FileName.ToLower() == (attachment.DisplayName.ToLower() + ".txt"));
                            try
                            {
                                cc.Add(mailItem.Attachments.Add(fullPath, Type.Missing, Type.Missing, Type.Missing));
                                if (existingAttachment != null)
                                    existingAttachment.Delete();
                            }
                            catch (Exception ex) // Attachment too big. Exception thrown "An internal error has occurred."
                            {
                                logger.Error("Attachment is probably too big.", ex);
                                COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.StoreInOutlookFileTooBigBody],
                                    SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.StoreInOutlookFileTooBigTitle]);
                            }
                        }
                        // The temp file is deleted whether or not the add succeeded, after the
                        // using block has ended.
                        File.Delete(fullPath);
                    }
                    );
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Could not save attachment to mail item.");
                }
            }
            );
        }

        private static bool GetSaveFilePath(MailAttachment attachment, out string saveFilePath)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = attachment.DisplayName;
            sfd.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.AllFiles];
            sfd.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion] + " " + attachment.DisplayName;
            var dialogResult = sfd.ShowDialog();
            if (dialogResult != true)
            {
                saveFilePath = null;
                return false;
            }
            saveFilePath = sfd.FileName;
            return true;
        }
    }
}
