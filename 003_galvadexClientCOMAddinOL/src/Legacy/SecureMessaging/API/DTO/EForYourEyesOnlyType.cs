namespace galvadex.Client.COMAddin.OL.Legacy.SecureMessaging.API.DTO
{
    /// <summary>
    /// The eyes-only (FYEO) kind of a message: none, the service password, or a password of its
    /// own. MessageRetriever writes the name into the message options.
    /// </summary>
    public enum EForYourEyesOnlyType
    {
        disabled,
        penPass,
        uniquePass
    }
}
