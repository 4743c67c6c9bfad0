using galvadex.Client.COMAddin.OL.Legacy.svcData;

namespace galvadex.Client
{
    /// <summary>
    /// One feature of an activation's package (CActivation.PackageFeatureList), read from the
    /// service's JSON: its key, its type, whether it is on, and how it shows in the menus.
    /// </summary>
    public class Feature
    {
        public string key { get; set; }

        public string type { get; set; }

        public bool value { get; set; }

        public FeatureAttributes uiAttributes { get; set; }
    }
}
