/*
 * Saves all attachments of a secure message as one zip file at a path the user picks. It first
 * asks for the path on the UI thread, then gets an authenticated client for the message's account
 * binding. It has the server build a zip of the attachments and polls every half second until the
 * server reports 100 percent. It then streams the zip to disk, driving each attachment's progress
 * state on the UI thread, and resets that state if any step inside the try fails.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using System.Collections.Generic;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecMsg.ClientLib;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using System;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Win32;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public class DownloadAllCommand : AsyncCommand
    {
        public string Name { get; set; }
        private SecureMessageViewModel message;
        /// <summary>
        /// Called again for the zip request and for each batch of UI updates, so every step uses
        /// the attachment list as it is at that moment.
        /// </summary>
        private System.Func<IEnumerable<MailAttachment>> attachmentGetter;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public DownloadAllCommand(
            SecureMessageViewModel message,
            string name,
            System.Func<IEnumerable<MailAttachment>> attachmentGetter)
        {
            this.Name = name;
            this.message = message;
            this.attachmentGetter = attachmentGetter;
        }

        public override async Task ExecuteAsync(object parameter)
        {
            logger.Info(Name + " clicked.");

            var path = await AddinModule.CurrentInstance.Runner.RunInUIThread<string>(() =>
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // The suggested name carries the current date as month-day-two-digit-year, and the
                // title below repeats the name after the download question.
                saveFileDialog.FileName = $"Secure_Files_{DateTime.Now:MM-dd-yy}.zip";
                saveFileDialog.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.ZipFiles];
                saveFileDialog.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion] + " " + saveFileDialog.FileName;
                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so both false and null count as a cancel and
                // yield a null path.
                if (result != true)
                {
                    logger.Info(Name + ": User cancelled.");
                    return null;
                }
                else
                    return saveFileDialog.FileName;
            });

            if (path == null)
                return;

            logger.Info(Name + ": Downloading to " + path + ".");

            var binding = message.Binding;
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
            SecMsg.ClientLib.SecureMessagingClient client;
            try
            {
                // From here on, failures in client setup, the zip calls or the file write reach
                // the catch below, which clears the attachments' download state.
                client = await session.GetClient(true, false);
                AccountAuthentication.SetupAutoAuthenticationUi(this.message, client, this.message.Token);

                // The timeout could be smarter/relative to file size. 
                // But it is supposed to zip up things in seconds, 
                // so meh, this is probably good enough. 
                var response = await client.ExecuteTaskAsync(new CreateAttachmentZip()
                {
                    AttachmentGuids = new List<System.Guid>(attachmentGetter().Select(a => a.AttachmentGuid))
                }, message.Token);

                var fileguid = response.Response?.ZipFileGuid;

                logger.Info($"{Name}: Created zip file, guid: {fileguid:D}");

                // A null response or a null guid only logs and returns, without touching the
                // attachments.
                if (fileguid == null)
                {
                    logger.Error("ZipFileGuid was null...");
                    return;
                }

                // The 30-second timer is linked with the message token. The linked token is
                // checked only at the top of each pass, so after about 60 quick polls cancellation
                // throws into the catch.
                var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                using (var softtoken = CancellationTokenSource.CreateLinkedTokenSource(message.Token, timeoutTokenSource.Token))
                {
                    while (true)
                    {
                        softtoken.Token.ThrowIfCancellationRequested();
                        await Task.Delay(TimeSpan.FromSeconds(0.5));
                        var statusresult = await client
                            .ExecuteTaskAsync(new CheckAttachmentZipStatus()
                            {
                                ZipFileGuid = fileguid.Value
                            }, message.Token);

                        logger.Info($"{Name}: Status is {statusresult?.Response?.Status}, progress: {statusresult?.Response?.PercentComplete}.");

                        // Only an exact 100 ends the loop; a null response or a lower percentage
                        // keeps polling until the token cancels.
                        if (statusresult?.Response?.PercentComplete == 100)
                            break;
                    }
                }

                // Shared with the write handler below. It grows by 0.1 per BytesWritten event and
                // wraps to 0 after passing 1.00, so the bars cycle instead of following real
                // bytes; at 0.3 an attachment of Size 1000 shows 300.
                var fakeprog = 0.00D; // This is fake progress... based on server completion
                using (var fs = new FileStream(path, FileMode.Create))
                using (var es = new EventStream(fs))
                {
                    // The UI update inside this handler is not awaited, so writing to the file
                    // does not wait for it.
                    es.BytesWritten += (sender, args) =>
                    {
                        logger.Debug($"{Name}: Wrote {ByteSizeHelper.FormatBytes(args.BytesWritten)} to {path}.");
                        // Assmuption is that all attachments are uploading at the same rate... 
                        AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                        {
                            foreach (var att in attachmentGetter())
                                att.BytesDownloaded = (long)(att.Size * fakeprog);
                            fakeprog += 0.10;
                            if (fakeprog > 1.00) fakeprog = 0.00;
                        });

                    };

                    // All attachments start as downloading from zero before the stream begins, so
                    // the handler's values appear on a visible bar.
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        foreach (var att in attachmentGetter())
                        {
                            att.IsDownloading = true;
                            att.BytesDownloaded = 0;
                        }
                    });

                    logger.Info($"{Name}: Calling DownloadAttachmentZip( guid:{fileguid}), path:{path}.");
                    // Streams the server's zip into the EventStream that wraps the chosen file.
                    await client.ExecuteTaskStream(new DownloadAttachmentZip()
                    {
                        ZipFileGuid = fileguid.Value
                    }, es, message.Token);

                    // Each attachment shows its full size and is flagged downloaded; the
                    // two-second pause below keeps this visible before the bars are cleared.
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        foreach (var att in attachmentGetter())
                        {
                            att.IsDownloading = true;
                            att.BytesDownloaded = att.Size;
                            att.IsDownloaded = true;
                        }
                    });

                    await Task.Delay(TimeSpan.FromSeconds(2));

                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        foreach (var att in attachmentGetter())
                        {
                            att.IsDownloading = false;
                            att.BytesDownloaded = 0;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including the timeout's cancellation, clears the downloading
                // flag and progress but leaves IsDownloaded as it was, and it is not rethrown.
                logger.Error(ex, $"DownloadAll failed. Resetting attachments.");
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    foreach (var att in attachmentGetter())
                    {
                        att.IsDownloading = false;
                        att.BytesDownloaded = 0;
                    }
                });
            }
        }
    }
}
