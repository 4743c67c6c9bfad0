/*
 * Checks AttachmentQueues, the channel between the add-in and the upload monitor, by opening two
 * instances on one temp folder inside a single process. On the add-in side, Start hands back write
 * and read values. The monitor side's Start takes them in swapped order, so each side reads what
 * the other writes. Uploads written with the true flag stay as files in the folder until acked.
 * Session resets travel from the monitor to the add-in and back, and ReEnqueue keeps a failed
 * upload for the next monitor started on the same values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SecMsg.ClientLib.Attachments.Queue;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test uses its own folder under the temp path and a 30-second token, so a stuck read
    /// fails instead of hanging.
    /// </summary>
    public class AttachmentQueueTests
    {
        /// <summary>
        /// Walks one session end to end. An upload written with true leaves a file until it is
        /// acked, a cancel carries only the GUID, and a second Start while the monitor is attached
        /// gives null. A reset asked by the monitor is answered by the add-in, and progress reaches
        /// the add-in while the monitor's queue stays empty.
        /// </summary>
        [Fact]
        public void Queue_CarriesUploadsToTheMonitorAndTheSessionReplyBack()
        {
            var folder = Path.Combine(Path.GetTempPath(), "secmsg-queue-" + Guid.NewGuid().ToString("N"));
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // Both instances share the folder; leaving the using blocks disposes both sides.
            using (var addin = new AttachmentQueues(folder))
            using (var monitor = new AttachmentQueues(folder))
            {
                addin.Start(timeout.Token, out var write, out var read);
                // The add-in launches the monitor with -op=read -ip=write.
                monitor.Start(read, write, timeout.Token);

                var attachment = Guid.NewGuid();
                // Command is not set here, yet the monitor reads Upload, so Upload is what an
                // unset command carries.
                addin.Queue.WriteObject(new ClientServiceCommand { UploadFile = new AttachmentQueueMessageData { AttachmentGuid = attachment, UploadFile = new UploadFileData { Data = "{}" } } }, true);
                // Writing with true leaves exactly one file in the folder until the monitor acks
                // the message.
                Assert.Single(Directory.GetFiles(folder));

                var upload = monitor.Queue.ReadObject(timeout.Token);
                Assert.Equal(attachment, upload.Data.UploadFile.AttachmentGuid);
                Assert.Equal(AttachmentQueueCommand.Upload, upload.Data.UploadFile.Command);
                upload.Ack();
                // Ack removes that file, so the upload is not read again.
                Assert.Empty(Directory.GetFiles(folder));

                // The add-in's cancel names the attachment by its GUID alone.
                addin.Queue.WriteObject(new ClientServiceCommand { UploadFile = new AttachmentQueueMessageData { AttachmentGuid = attachment, Command = AttachmentQueueCommand.Cancel } });
                var cancelRequest = monitor.Queue.ReadObject(timeout.Token);
                Assert.Equal(AttachmentQueueCommand.Cancel, cancelRequest.Data.UploadFile.Command);
                Assert.Equal(attachment, cancelRequest.Data.UploadFile.AttachmentGuid);
                Assert.Null(cancelRequest.Data.UploadFile.UploadFile);

                // While the monitor is attached the add-in has no new pipes to hand on.
                addin.Start(timeout.Token, out var again, out _);
                // Null means the monitor still holds what the first Start handed out.
                Assert.Null(again);

                // ResetSession blocks until the add-in answers, so it runs on a pool thread while
                // this thread reads the request and writes the reply.
                var reset = Task.Run(() => monitor.ResetSession("portal-user"));
                var request = addin.Queue.ReadObject(timeout.Token);
                Assert.Equal("portal-user", request.Data.ResetSession.BindingKey);
                addin.Queue.WriteObject(new ClientServiceCommand { ResetSessionResponse = new ResetSessionResponse { ServiceUrl = "http://127.0.0.1/", SessionToken = "s2" } }, false);
                // The reply written on the add-in's queue ends the blocked ResetSession, whose
                // result carries the token "s2".
                Assert.Equal("s2", reset.Result.SessionToken);

                // Progress goes to the add-in; the session reply never reached the monitor's queue.
                monitor.ShowProgress(attachment, 42);
                Assert.Equal(42, addin.Queue.ReadObject(timeout.Token).Data.ShowProgress.BytesUploaded);
                // The 200 ms token makes the read give up. A null result shows the reply was
                // consumed by ResetSession and the progress message was not echoed to the monitor.
                Assert.Null(monitor.Queue.ReadObject(new CancellationTokenSource(200).Token));
            }
        }

        /// <summary>
        /// Two concurrent renewals must each get the answer echoing their own key. An upload that
        /// one monitor acked and re-enqueued must be read by the next monitor started on the same
        /// values, with its failure count intact.
        /// </summary>
        [Fact]
        public void Queue_AnswersEachRenewalAndKeepsARequeuedUploadForTheNextMonitor()
        {
            var folder = Path.Combine(Path.GetTempPath(), "secmsg-queue-" + Guid.NewGuid().ToString("N"));
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            using (var addin = new AttachmentQueues(folder))
            {
                addin.Start(timeout.Token, out var write, out var read);
                using (var monitor = new AttachmentQueues(folder))
                {
                    monitor.Start(read, write, timeout.Token);
                    // Two uploads find the session expired at once; the add-in answers in order.
                    var renewals = new[] { "a", "b" }.Select(key => Task.Run(() => monitor.ResetSession(key))).ToArray();
                    var asked = new[] { addin.Queue.ReadObject(timeout.Token), addin.Queue.ReadObject(timeout.Token) };
                    foreach (var request in asked)
                        addin.Queue.WriteObject(new ClientServiceCommand { ResetSessionResponse = new ResetSessionResponse { SessionToken = request.Data.ResetSession.BindingKey } });
                    // WaitAll returns false if any renewal is still blocked after 10 seconds.
                    Assert.True(Task.WaitAll(renewals, 10000));
                    Assert.Equal(new[] { "a", "b" }, renewals.Select(r => r.Result.SessionToken));

                    // A failed upload is acked and requeued with one more failure, as QueueRunner does.
                    addin.Queue.WriteObject(new ClientServiceCommand { UploadFile = new AttachmentQueueMessageData { UploadFile = new UploadFileData { Data = "{}" } } }, true);
                    var upload = monitor.Queue.ReadObject(timeout.Token);
                    upload.Ack();
                    // Failures goes from 0 to 1 before ReEnqueue.
                    upload.Data.UploadFile.Failures++;
                    monitor.Queue.ReEnqueue(upload);
                }
                // The first monitor is disposed before the next one starts on the same read and
                // write values, so the requeued upload has to outlive it.
                using (var next = new AttachmentQueues(folder))
                {
                    next.Start(read, write, timeout.Token);
                    // A 2-second token bounds the read; a count of 1 shows that the increment made
                    // before ReEnqueue was kept.
                    Assert.Equal(1, next.Queue.ReadObject(new CancellationTokenSource(2000).Token).Data.UploadFile.Failures);
                }
            }
        }
    }
}
