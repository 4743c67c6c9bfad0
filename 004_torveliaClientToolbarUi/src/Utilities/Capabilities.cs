namespace torvelia.Client.ToolbarUi.Utilities
{
    /// <summary>
    /// What the web app loaded in a browser window reports of itself: its version, when it was
    /// deployed, and its single-mode settings.
    /// </summary>
    public class Capabilities
    {
        public class SingleModeInfo
        {
            public bool HideDS { get; set; }
        }

        public string Version { get; set; }
        public string Deployed { get; set; }
        public SingleModeInfo SingleMode { get; set; }
        public bool IsSingleModeHideDS => SingleMode?.HideDS == true;
    }
}
