namespace galvadex.Client.COMAddin.OL.Implementation.Reading
{
    /// <summary>The format of a secure message's notification mail.</summary>
    public enum NotificationFormat
    {
        Html,
        Text
    }
}
