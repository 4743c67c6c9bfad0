/*
 * Abstract upload state holding a queued upload item with its attachment, progress, error and
 * cancel flag, plus event args that hand such a state to handlers.
 */
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Attachments.Queue;
using SecMsg.ClientLib.Models;
using System;
using System.Collections.Generic;

namespace SecMsg.QueueMonitor.Queue
{
    public class UploadEvent : EventArgs
    {
        /// <summary>
        /// Handlers receive the state object itself, so later changes to it stay visible.
        /// </summary>
        public UploadAttachmentState State { get; private set; }

        public UploadEvent(UploadAttachmentState state)
        {
            this.State = state;
        }
    }
    public abstract class UploadAttachmentState
    {
        public abstract void Pause();

        public abstract void Resume();

        public SecMsgAttachment Attachment { get; set; }

        /// <summary>
        /// Set only by the constructor, unlike the publicly settable Attachment.
        /// </summary>
        public UploadFileData Item { get; private set; }

        public UploadAttachmentState(UploadFileData item)
        {
            this.Item = item;
        }

        /// <summary>
        /// Was cancelled ..by user
        /// </summary>
        public bool IsCancelled { get; protected set; }

        public bool IsFailed { get; private set; }

        public AttachmentUploadProgress Progress { get; protected set; }

        public Exception Error { get; protected set; }
    }
}
