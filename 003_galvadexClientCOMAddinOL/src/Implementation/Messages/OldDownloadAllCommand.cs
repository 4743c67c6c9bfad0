/*
 * Downloads all of a secure message's attachments as one zip file, saved to a path the user picks
 * in a save dialog. ExecuteAsync checks the combined size first, then gets the path on the UI
 * thread. It then has the server build a zip from the attachment GUIDs, polls until the server
 * reports it complete, and streams it into the chosen file. The attachment view models from
 * attachmentGetter are the shared state: each stage sets their IsDownloading, BytesDownloaded and
 * IsDownloaded values, and any exception after the dialog resets them.
 */
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Win32;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	public class OldDownloadAllCommand : AsyncCommand
	{
		public string Name { get; set; }
		torvelia.Client.ToolbarUi.SecureMessageViewModel message;
		/// <summary>
		/// Invoked again at each stage rather than cached, so every loop acts on whatever
		/// collection it returns at that moment.
		/// </summary>
		Func<IEnumerable<torvelia.Client.ToolbarUi.MailAttachment>> attachmentGetter;
		static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		public OldDownloadAllCommand(torvelia.Client.ToolbarUi.SecureMessageViewModel message, string name, Func<IEnumerable<torvelia.Client.ToolbarUi.MailAttachment>> attachmentGetter)
		{
			this.Name = name;
			this.message = message;
			this.attachmentGetter = attachmentGetter;
		}

		public override async Task ExecuteAsync(object parameter)
		{

			// For example, three attachments of 40,000,000 bytes sum to 120,000,000, which exceeds
			// the limit below, so the overlimit message is shown and nothing is downloaded.
			var size = attachmentGetter().Sum(attachment => attachment.Size);
			if (size > 104857600)
			{
				ToolbarMessage.ShowOk(
					SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Tooltips.DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT.BODY],
					SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Tooltips.DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT.TITLE]);
				logger.Trace($@"DownloadAllCommand :: Showing {SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Tooltips.DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT.TITLE]} toolbar message for user. Sum of attachment sizes:{size}");
				return;
			}

			logger.Info($"{Name} clicked.");
			// The dialog runs through the add-in's UI-thread runner; a null result means the user
			// cancelled, and the method returns before any server call or attachment change.
			var path = await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
			{
				var saveFileDialog = new SaveFileDialog
				{
					FileName = string.Format(
						"Secure_Files_{0:MM-dd-yy}.zip",
						DateTime.Now),
					Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.ZipFiles],
				};
				// The title appends the default file name, whose date part is
				// month-day-two-digit-year of the current local time.
				saveFileDialog.Title = $"{SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion]} {saveFileDialog.FileName}";
				if (saveFileDialog.ShowDialog() != true)
				{
					logger.Info($"{Name}: User cancelled.");
					return null;
				}

				return saveFileDialog.FileName;
			});
			if (path == null)
				return;
			logger.Info($"{Name}: Downloading to {path}.");

			try
			{
				var binding = message.Binding;
				var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
				// Attachments are marked as downloading before the client is fetched, so they show
				// as busy during zip creation and polling too.
				foreach (var attachment in attachmentGetter())
				{
					attachment.IsDownloading = true;
					attachment.BytesDownloaded = 0;
				}
				var client = await session.GetClient(true, false);
				AccountAuthentication.SetupAutoAuthenticationUi(message, client, message.Token);
				var createAttachmentZipResponse = await client.ExecuteTaskAsync(new CreateAttachmentZip
				{
					AttachmentGuids = new List<Guid>(attachmentGetter().Select(a => a.AttachmentGuid)),
				},
				message.Token);

				// Server-reported errors are only logged here; the missing-GUID check below is
				// what aborts the download.
				if (createAttachmentZipResponse?.Response?.ResponseStatus?.Errors?.Any() == true)
					logger.Error($"Error occured during downloading all attachments, Sum of attachment sizes: {size},"
											+ $"Error code: {createAttachmentZipResponse.Response?.ResponseStatus?.ErrorCode}, "
											+ $"Error: {createAttachmentZipResponse.Response?.ResponseStatus?.Message}");

				var zipFileGuid = createAttachmentZipResponse.Response?.ZipFileGuid;
				logger.Info($"{Name}: Created zip file, guid: {zipFileGuid:D}");
				if (!zipFileGuid.HasValue)
				{
					logger.Error($"ZipFileGuid was null...");
					throw new InvalidOperationException("ZipFileGuid was null.");
				}

				// The linked token throws OperationCanceledException, caught below, once 30
				// seconds pass or the message token is cancelled. The check runs before each 500
				// ms wait, so every poll takes at least half a second.
				var deadline = new CancellationTokenSource(TimeSpan.FromMilliseconds(30 * 1000)).Token;
				var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(message.Token, deadline);
				var cancellationToken = linkedCancellationTokenSource.Token;
				SecureMessagingClientResult<CheckAttachmentZipStatusResponse> statusResponse = null;
				while (true)
				{
					cancellationToken.ThrowIfCancellationRequested();
					await Task.Delay(TimeSpan.FromMilliseconds(500));
					statusResponse = await client.ExecuteTaskAsync(new CheckAttachmentZipStatus { ZipFileGuid = zipFileGuid.Value },
						message.Token);
					logger.Info($"{Name}: Status is {statusResponse?.Response?.Status}, progress: {statusResponse?.Response?.PercentComplete}.");
					// Only an exact PercentComplete of 100 ends the loop; any other value, or a
					// null response, polls again.
					if (statusResponse?.Response?.PercentComplete == 100)
						break;
				}
				// Each write event sets every attachment's BytesDownloaded to Size times prog,
				// then adds 0.1. For a 1000-byte attachment the first writes show 0, 100, 200 and
				// so on, and prog returns to 0 once it passes 1.
				double prog = 0;
				using (var fileStream = new FileStream(path, FileMode.Create))
				using (var stream = new EventStream(fileStream))
				{
					stream.BytesWritten += (sender, args) =>
					{
						logger.Debug($"{Name}: Wrote {ByteSizeHelper.FormatBytes(args.BytesWritten)} to {path}.");
						// The handler does not await the runner, so the write continues while the
						// UI update is queued.
						AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
						{
							foreach (var a in attachmentGetter())
							{
								a.BytesDownloaded = (long)(a.Size * prog);
							}
							prog += .1;
							if (prog > 1)
								prog = 0;
						});
					};
					await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
					{
						foreach (var attachment in attachmentGetter())
						{
							attachment.IsDownloading = true;
							attachment.BytesDownloaded = 0;
						}
					});
					logger.Info($"{Name}: Calling DownloadAttachmentZip( guid:{zipFileGuid}), path:{path}.");
					await client.ExecuteTaskStream(new DownloadAttachmentZip { ZipFileGuid = zipFileGuid.Value },
						stream,
						message.Token);

					// When the stream call completes, every attachment is shown as fully
					// downloaded. After the two-second delay the next block clears IsDownloading
					// and BytesDownloaded but leaves IsDownloaded set.
					await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
					{
						foreach (var attachment in attachmentGetter())
						{
							attachment.IsDownloading = true;
							attachment.BytesDownloaded = attachment.Size;
							attachment.IsDownloaded = true;
						}
					});
					// I mean this delay is a bit silly but it's to mask if someone has a fast machine or the backend doesn't generate
					// the zip fast enough.
					await Task.Delay(TimeSpan.FromSeconds(2));
					await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
					{
						foreach (var attachment in attachmentGetter())
						{
							attachment.IsDownloading = false;
							attachment.BytesDownloaded = 0;
						}
					});
				}
			}
			catch (Exception e)
			{
				// Reached on a null zip GUID, a timeout, cancellation or an IO failure. The
				// attachments are reset on the UI thread, and a partly written file is left at the
				// path.
				logger.Error(e, $"DownloadAll failed. Resetting attachments. Size of attachments to donwload: {size}");

				await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
				{
					foreach (var attachment in attachmentGetter())
					{
						attachment.IsDownloading = false;
						attachment.BytesDownloaded = 0;
					}
				});
			}
		}
	}
}
