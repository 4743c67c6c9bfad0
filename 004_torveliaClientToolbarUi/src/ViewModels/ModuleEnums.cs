namespace torvelia.Client.ToolbarUi.ViewModels
{
    /// <summary>The state of one part (module) of the secure pane.</summary>
    public enum SecureMessageModuleState
    {
        Active,
        Loading,
        Loaded,
        Populated,
        Processing,
        Disabled,
        Enabled,
        Shown,
        Hidden,
        Error,
        Failed,
        Message,
        NoAttachments,
        OpenCollapsed
    }

    /// <summary>A message body's format; both spellings of each are in use.</summary>
    public enum NewMessageBodyFormat
    {
        Html,
        HTML,
        Text,
        PlainText
    }
}
