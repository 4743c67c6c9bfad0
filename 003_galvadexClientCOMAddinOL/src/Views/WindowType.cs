namespace galvadex.Client.COMAddin.OL.Views
{
    /// <summary>The kind of Outlook window a page was loaded in, as its name goes into telemetry.</summary>
    public enum WindowType
    {
        Inspector,
        Explorer
    }
}
