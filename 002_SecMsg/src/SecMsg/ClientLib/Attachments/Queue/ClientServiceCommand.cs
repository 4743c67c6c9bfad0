using System;

namespace SecMsg.ClientLib.Attachments.Queue
{
    /// <summary>
    /// One message between the add-in and QueueMonitor; exactly one of its parts is set.
    /// </summary>
    public class ClientServiceCommand
    {
        /// <summary>Add-in to monitor: upload a file, or cancel its upload.</summary>
        public AttachmentQueueMessageData UploadFile { get; set; }

        /// <summary>Monitor to add-in: the session expired, send a new one.</summary>
        public ResetSessionCommand ResetSession { get; set; }

        /// <summary>Add-in to monitor: the answer to ResetSession.</summary>
        public ResetSessionResponse ResetSessionResponse { get; set; }

        /// <summary>Monitor to add-in: an upload failed.</summary>
        public ShowFailedCommand ShowFailed { get; set; }

        /// <summary>Monitor to add-in: how far an upload is.</summary>
        public ShowProgressCommand ShowProgress { get; set; }
    }

    public class ResetSessionCommand
    {
        public string BindingKey { get; set; }
    }

    public class ResetSessionResponse
    {
        public string ServiceUrl { get; set; }
        public string SessionToken { get; set; }
    }

    public class ShowFailedCommand
    {
        public Guid AttachmentGuid { get; set; }
    }

    public class ShowProgressCommand
    {
        public Guid AttachmentGuid { get; set; }
        public long BytesUploaded { get; set; }
    }

    /// <summary>
    /// Upload is the default, so a request that sets no command asks for an upload.
    /// </summary>
    public enum AttachmentQueueCommand
    {
        Upload,
        Cancel
    }

    public class AttachmentQueueMessageData
    {
        public Guid AttachmentGuid { get; set; }
        public UploadFileData UploadFile { get; set; }
        public AttachmentQueueCommand Command { get; set; }
        /// <summary>How many times the upload failed so far.</summary>
        public int Failures { get; set; }
    }

    /// <summary>
    /// What QueueMonitor needs to upload one file: the session and service to use, and the file
    /// (Data, a serialized SecMsgAttachment). Status "Done" marks a finished upload.
    /// </summary>
    public class UploadFileData
    {
        public string SessionToken { get; set; }
        public string ServiceUri { get; set; }
        public string Data { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// What the add-in offers QueueMonitor: a new session, and the display of failures and progress.
    /// </summary>
    public interface IClientService
    {
        Tuple<string, string> ResetSession(string bindingKey);

        void ShowFailed(Guid fileGuid);

        void ShowProgress(Guid fileGuid, long bytesUploaded);
    }
}
