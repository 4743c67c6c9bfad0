namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>
    /// The service package of a legacy activation, read from its stored JSON
    /// (CActivation.jsonPackage). The add-in reads nothing from it beyond its presence.
    /// </summary>
    public class PackageEx
    {
    }
}
