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
}
