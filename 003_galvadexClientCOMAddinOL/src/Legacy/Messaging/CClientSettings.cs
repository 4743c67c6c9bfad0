namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>
    /// The client settings of the legacy model. CConfig creates and resets them; the settings
    /// themselves now live in ViewModels.Preferences, so nothing is kept here.
    /// </summary>
    public class CClientSettings
    {
    }
}
