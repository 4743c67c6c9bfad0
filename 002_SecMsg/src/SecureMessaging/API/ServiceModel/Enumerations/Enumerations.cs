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
}
