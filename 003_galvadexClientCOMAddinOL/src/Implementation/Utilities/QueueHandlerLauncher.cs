/*
 * Launches the SecMsg.QueueMonitor.exe helper from the folder of the MessageQueue assembly and
 * serves its requests over a pipe pair. The parameterless Start opens the add-in's attachment
 * queues to obtain writer and read handles and passes them on. The second Start keeps a
 * still-running monitor unless killAll applies, builds the command line and starts the process. It
 * then runs a background loop that answers session-reset requests with a fresh token and service
 * URL, and applies failure or progress reports to matching attachments of messages being edited,
 * on the UI thread. The loop ends on a null read, a pipe close or add-in shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using SecMsg.ClientLib.Attachments.Queue;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using ServiceMq;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	public static class QueueHandlerLauncher
	{
		/// <summary>
		/// Forces the -stop-all argument on the first launch through this class.
		/// </summary>
		private static bool isFirstStart = true;
		/// <summary>
		/// Holds the last launched monitor; it is cleared when the pipe closes or a launch fails.
		/// </summary>
		private static Process qmProcess = null;
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public static bool Start(bool killAll = true)
		{
			string handle = null;
			string readhandle = null;
			AddinModule.CurrentInstance.AttachmentQueues.Start(AddinModule.CurrentInstance.ShutdownToken, out handle, out readhandle);
			if (readhandle == null || handle == null)
			{
				// Missing handles count as success, but no monitor is launched.
				return true;
			}
			return Start(handle, readhandle, killAll);
		}

		public static bool Start(string writerHandle, string readPipeHandle, bool killAll = false)
		{
			// Example: a first call with killAll=false still runs with killAll=true, and every
			// later call keeps the value passed in.
			killAll = (killAll || isFirstStart);
			isFirstStart = false;
			var q = AddinModule.CurrentInstance.AttachmentQueues;
			var pProcess = qmProcess;
			if (pProcess != null && !pProcess.HasExited && !killAll)
			{
				logger.Info(String.Format("QM Process {0} is still running, not starting new one.", pProcess.Id));
				return true;
			}
			try
			{
				var codeBase = Assembly.GetAssembly(typeof(MessageQueue)).CodeBase;
				if (codeBase.StartsWith("file://"))
				{
					codeBase = codeBase.Substring("file:///".Length).Replace('/', '\\');
				}
				var queueMonExePath = Path.Combine(Path.GetDirectoryName(codeBase), "SecMsg.QueueMonitor.exe");
				qmProcess = new Process();
				// Any remaining "file:\" prefix is removed so that FileName is a plain path.
				if (queueMonExePath.StartsWith(@"file:\"))
				{
					queueMonExePath = queueMonExePath.Substring(@"file:\".Length);
				}
				qmProcess.StartInfo.FileName = queueMonExePath;
				if (killAll)
				{
					// The read handle goes to -op and the writer handle to -ip.
					qmProcess.StartInfo.Arguments = "runall-toolbar -stop-all -op=" + readPipeHandle + " -ip=" + writerHandle;
				}
				else
				{
					qmProcess.StartInfo.Arguments = "runall-toolbar -op=" + readPipeHandle + " -ip=" + writerHandle;
				}
				qmProcess.StartInfo.UseShellExecute = false;

				CancellationTokenSource exitSource = new CancellationTokenSource();
				// When the pipe closes, the process reference is dropped and exitSource is
				// cancelled, which stops the read loop and closes the queue.
				q.Queue.PipeClosed += (s, a) =>
				{
					qmProcess = null;
					exitSource.Cancel();
				};

				qmProcess.Start();
				// Called only after the child process has started, because the handles named in
				// its arguments must still be open when it launches.
				q.Queue.DisposeLocalCopyOfHandles();

				// The loop stops on either a pipe close or add-in shutdown.
				var source = CancellationTokenSource.CreateLinkedTokenSource(exitSource.Token, AddinModule.CurrentInstance.ShutdownToken);
				exitSource.Token.Register(() => q.Queue.Close());
				// Fire-and-forget: Start returns before any command has been handled.
				Task.Run(async () =>
				{
					while (true)
					{
						// A cancellation is checked only after the read returns. A null read comes
						// at shutdown or when the pipe closes, and ends the loop too.
						var m = q.Queue.ReadObject(source.Token);
						logger.Trace("QHL ID: " + m?.Id + ".");
						if (m == null || source.Token.IsCancellationRequested)
						{
							break;
						}
						var cmd = m.Data;
						if (cmd == null)
						{
							continue;
						}
						try
						{
						if (cmd.ResetSession != null)
						{
							// WaitAll blocks this loop until a client is obtained. If that fails,
							// the AggregateException reaches the catch below and no response is
							// written.
							var binding = SecureAccountBinding.FromKey(cmd.ResetSession.BindingKey);
							string session = null;
							string uri = null;
							Task.WaitAll(Task.Run(async () =>
							{
								var client = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding).GetClient(true, false);
								session = client.SessionToken;
								uri = client.BaseUrl.AbsoluteUri;
								logger.Debug("QM requested new session. Giving it a new session token.");

								logger.Debug("Launching the queue monitor to retry it.");
							}));
							q.Queue.WriteObject(new ClientServiceCommand()
							{
								ResetSessionResponse = new ResetSessionResponse()
								{
									ServiceUrl = uri,
									SessionToken = session
								}
							}, false);
						}
						else if (cmd.ShowFailed != null)
						{
							logger.Trace("QHL ID: " + m?.Id + " - SHOW FAILED.");
							// The query is deferred, so it is only evaluated when the loop below
							// runs on the UI thread.
							var attachments = SecureMessageViewModel.All.Where(sm => sm.IsEditing).Select(sm =>
								Enumerable.Concat(sm.Attachments, sm.ESignatureDocuments).Where(a => a.AttachmentGuid == cmd.ShowFailed.AttachmentGuid)).SelectMany(e => e);
							await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
							{
								foreach (var a in attachments)
								{
									a.IsFailed = true;
								}
							});
						}
						else if (cmd.ShowProgress != null)
						{
							logger.Trace("QHL ID: " + m?.Id + " - SHOW PROGRESS");
							// Unlike failure reports, progress reports also match folder entries.
							var attachments =
								SecureMessageViewModel.All.Where(sm => sm.IsEditing)
									.Select(sm => sm.Attachments.Concat(sm.ESignatureDocuments).Concat(sm.Folders).Where(a => a.AttachmentGuid == cmd.ShowProgress.AttachmentGuid))
									.SelectMany(e => e);
							await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
							{
								bool found = false;
								foreach (var a in attachments)
								{
									a.AttachmentStatus = AttachmentStatusEnum.Pending;
									a.IsUploading = true;
									logger.Trace("MSG " + m.Id + " - Uploading.");
									// Only a larger byte count is applied, so repeated or
									// out-of-order reports never move progress back. Example: with
									// 500 bytes recorded, a report of 400 is only logged; a report
									// of 1000 on a 1000-byte attachment marks it uploaded and
									// Successfull.
									if (cmd.ShowProgress.BytesUploaded > a.BytesUploaded)
									{
										a.BytesUploaded = cmd.ShowProgress.BytesUploaded;
										logger.Trace(String.Format("MSG {0} - Bytes Uploaded: {1}.", m.Id, a.BytesUploaded));
										if (a.Size <= cmd.ShowProgress.BytesUploaded)
										{
											logger.Trace("MSG " + m.Id + " - Upload Complete.");
											a.IsUploaded = true;
											a.IsUploading = false;
											a.AttachmentStatus = AttachmentStatusEnum.Successfull;
										}
									}
									else
									{
										logger.Trace(String.Format("MSG {0} - {1} <= {2}", m.Id, cmd.ShowProgress.BytesUploaded, a.BytesUploaded));
									}
									found = true;
								}
								if (!found)
								{
									logger.Trace(String.Format("MSG {0} - Can't find attachment with guid: {1}", m.Id, cmd.ShowProgress.AttachmentGuid));
								}
								else
								{
									logger.Trace(String.Format("MSG {0} - Found attachment with guid: {1}", m.Id, cmd.ShowProgress.AttachmentGuid));
								}
							});

						}
						else
						{
							logger.Trace("MSG " + m.Id + " - Unknown msg " + m.Json + ".");
						}
						}
						catch (Exception ex)
						{
							logger.Error(ex, "QHL ID: " + m?.Id + " - handling failed.");
						}
						// Messages with data are acknowledged after handling, even when handling
						// threw.
						m.Ack();
					}
				});
				logger.Info("Started SecQueueMonitor.");

				return true;
			}
			catch (Exception e)
			{
				// Clearing the reference lets a later Start try to launch the monitor again.
				qmProcess = null;
				logger.Error(e, "Async Upload failed: Couldn't start qm.");
				return false;
			}
		}
	}
}
