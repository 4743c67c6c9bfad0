namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    /// <summary>The outcome of checking the recipients of a plain (basic) message before it is sent.</summary>
    public enum BasicRecipientTestResult
    {
        AllPassed,
        AlreadySent,
        SendSecure,
        SendUnsecure,
        DoNotSend
    }
}
