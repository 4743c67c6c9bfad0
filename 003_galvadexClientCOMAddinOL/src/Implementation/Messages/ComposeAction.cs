namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// A compose action waiting for the window it opens (ComposeActionRegistry); ToEAction maps it
    /// to the window's EInspectorAction.
    /// </summary>
    public enum ComposeAction
    {
        None,
        New,
        NewSecure,
        ReplySecure,
        ReplyAllSecure,
        ForwardSecure
    }
}
