namespace SecureMessaging.API.ServiceModel.Enumerations
{
    public enum ServiceUrlType
    {
        WebMailService,
        MessageService,
        ConsoleUrl,
        WebApp,
        SecureMail
    }

    public enum ServiceStatus
    {
        Active,
        Invalid,
        Suspended,
        Cancelled
    }

    /// <summary>
    /// Service error codes (ResponseStatus.ErrorCode) the add-in handles by name. ERR_INVALID_GUID
    /// and REST_ERROR are the codes the service answers for an unknown Guid and a request it
    /// can't carry out.
    /// </summary>
    public enum SecureMessagingErrorCodes
    {
        ERR_INVALID_GUID = 61,
        REST_ERROR = 70,
        PORTAL_SUSPENDED = 940,
        RetrievalManualDownloadNeeded = 941,
        MessageHasBeenRecalled = 942,
        MessageRecipientAliasCannotBeFound = 943,
        NO_INFORMATION_TRACKING = 944,
        PW_CHECK_FAIL = 945
    }
}
