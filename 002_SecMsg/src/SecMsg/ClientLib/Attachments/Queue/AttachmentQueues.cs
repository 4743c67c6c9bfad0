using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BasicMq;

namespace SecMsg.ClientLib.Attachments.Queue
{
    /// <summary>
    /// The queue between the add-in and QueueMonitor. The add-in listens (Start with out names)
    /// and hands the two pipe names to the monitor it launches; the monitor connects (Start with
    /// the names). Upload requests are also kept in the folder until the monitor acks them.
    /// </summary>
    public class AttachmentQueues : IDisposable
    {
        private static readonly TimeSpan ResetSessionTimeout = TimeSpan.FromMinutes(2);
        private readonly object sync = new object();
        private readonly Queue<TaskCompletionSource<ResetSessionResponse>> resetSessions = new Queue<TaskCompletionSource<ResetSessionResponse>>();

        public AttachmentQueues(string folder)
        {
            Queue = new PipeQueue<ClientServiceCommand>(folder);
            Queue.Intercept = TakeResetSessionResponse;
        }

        public PipeQueue<ClientServiceCommand> Queue { get; private set; }

        /// <summary>
        /// The add-in's side. Gives null names while a monitor is attached, as there is nothing
        /// new to hand on; otherwise opens new pipes and gives their names.
        /// </summary>
        public void Start(CancellationToken token, out string writeHandle, out string readHandle)
        {
            lock (sync)
            {
                if (Queue.IsOpen)
                {
                    writeHandle = null;
                    readHandle = null;
                    return;
                }
                Queue.Listen(token, out writeHandle, out readHandle);
            }
        }

        /// <summary>
        /// QueueMonitor's side: connects to the pipes the add-in named.
        /// </summary>
        public void Start(string writePipeHandle, string readPipeHandle, CancellationToken token)
        {
            Queue.Connect(writePipeHandle, readPipeHandle, token);
        }

        /// <summary>
        /// Asks the add-in for a new session for the account and waits for its answer. The add-in
        /// answers the requests in order, so each answer goes to the oldest waiter.
        /// </summary>
        public ResetSessionResponse ResetSession(string bindingKey)
        {
            var waiter = new TaskCompletionSource<ResetSessionResponse>();
            lock (sync)
            {
                resetSessions.Enqueue(waiter);
                Queue.WriteObject(new ClientServiceCommand { ResetSession = new ResetSessionCommand { BindingKey = bindingKey } });
            }
            if (!waiter.Task.Wait(ResetSessionTimeout))
                throw new TimeoutException("The add-in gave no new session.");
            return waiter.Task.Result;
        }

        public void ShowProgress(Guid attachmentGuid, long bytes)
        {
            Queue.WriteObject(new ClientServiceCommand { ShowProgress = new ShowProgressCommand { AttachmentGuid = attachmentGuid, BytesUploaded = bytes } });
        }

        private bool TakeResetSessionResponse(QueueMessage<ClientServiceCommand> message)
        {
            if (message.Data?.ResetSessionResponse == null)
                return false;
            lock (sync)
            {
                if (resetSessions.Count > 0)
                    resetSessions.Dequeue().TrySetResult(message.Data.ResetSessionResponse);
            }
            return true;
        }

        public void Dispose()
        {
            Queue.Dispose();
        }
    }
}
