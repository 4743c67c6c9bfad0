namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Marks a pane implementation that can live in an explorer window (reading pane and inline
    /// responses), not only in an inspector.
    /// </summary>
    public interface IExplorerPelleMexForm
    {
    }
}
