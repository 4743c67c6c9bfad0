namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>
    /// How a package feature shows in the menus: its caption (customText), the link it opens
    /// (extLink; "internal" for the add-in's own dialogs) and whether it is visible.
    /// </summary>
    public class FeatureAttributes
    {
        public string customText { get; set; }

        public string extLink { get; set; }

        public bool visible { get; set; }
    }
}
