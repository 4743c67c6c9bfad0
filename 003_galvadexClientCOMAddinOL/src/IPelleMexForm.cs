namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// A pane that shows the secure message details: the explorer and inspector forms and the
    /// control inside them. AddinModule.GetAllForms hands them out to resize them all.
    /// </summary>
    public interface IPelleMexForm
    {
        /// <summary>
        /// Applies the message details width from the preferences; true when the pane is shown.
        /// </summary>
        bool UpdateWidth();
    }
}
