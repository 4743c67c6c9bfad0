namespace SecureMessaging.Messaging.API.ServiceModel.Enumerations
{
    public enum ProductTypeEnum
    {
        SecureFileSharingAdvanced,
        SecureFileSharing,
        EmailMessagePrivacy,
        SecureLargeFile,
        SecureWebmail,
        FreeConsumer,
        Professional,
        BusinessPremium,
        Torvelia,
        EdgeProtectedFile,
        SLF,
        SLFA,
        SME,
        ESS,
        FMO,
        MailOnly,
        Enterprise,
        attachmentSecurity
    }

    public enum AttachmentTypeEnum
    {
        File,
        SecureMessage,
        AttachedFile,
        Original,
        Placeholder,
        UploadOnly,
        Folder,
        Folders,
        FolderFiles,
        AttachedFolder,
        ESignature,
        ESignatures,
        ESign,
        EsignDoc,
        EsignDocument
    }

    public enum AttachmentStatusEnum
    {
        New,
        Normal,
        Pending,
        ReadyForUpload,
        UploadPending,
        UploadInProgress,
        UploadCanceled,
        InProgress,
        Processed,
        Ready,
        Attached,
        Successfull,
        Sent
    }
}

namespace SecureMessaging.Messaging.API.ServiceModel.Enumerations
{
    public enum MessageStatusEnum
    {
        None,
        Unknown,
        Draft,
        Active,
        Sent,
        Expired,
        Recalled,
        Shredded
    }

    public enum MessageBodyFormatEnum
    {
        Html,
        Text,
        PlainText
    }

    public enum UserGroupEnum
    {
        Professional,
        Academic,
        EdocUser,
        Guest
    }

    /// <summary>
    /// What a participant did with a message; the names are the TrackingDetail.TrackingType text.
    /// </summary>
    public enum TrackingTypeEnum
    {
        RETRIEVED,
        OPENED,
        REPLIED,
        FORWARD,
        PRINTED,
        DELETED
    }

    /// <summary>
    /// Files and Documents are asked for in InitDownloadAll; the service lists the prepared zips
    /// as SecureMessage (files) and ESignature (documents for approval).
    /// </summary>
    public enum DownloadAllAttachmentTypeEnum
    {
        Files,
        Documents,
        SecureMessage,
        ESignature
    }

    /// <summary>
    /// The state of a download-all button.
    /// </summary>
    public enum DownloadAllStatusEnum
    {
        Unknown,
        NotAvailable,
        Available,
        Pending,
        Downloading,
        Completed,
        ThankYou
    }

    /// <summary>
    /// The form an attachment is downloaded in (DownloadAttachmentChunk.DownloadType).
    /// </summary>
    public enum AttachmentDownloadType
    {
        Main,
        Compose,
        Converted,
        EmailClient,
        InBrowser,
        SummaryDocument
    }

    /// <summary>
    /// The file type a converted download is asked in (DownloadAttachmentChunk.DownloadFileType).
    /// </summary>
    public enum AttachmentDownloadFileType
    {
        Pdf
    }

    public enum MessageActionEnum
    {
        Default,
        Compose,
        NewSecure,
        SendSecureMessage
    }

    /// <summary>
    /// The names GetServicePublicSettingsResponse.FeatureFlags lists when a feature is on.
    /// </summary>
    public enum FeatureFlagEnum
    {
        ConsumerDownloadAllAttachments
    }

    /// <summary>
    /// SaveMessage.ExpiryGroup: Custom means the ExpiryDate given.
    /// </summary>
    public enum MessageExpiryGroupEnum
    {
        Custom
    }
}
