using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    /// <summary>
    /// A DLP read mode (DlpReadMode): recognises a gateway's verdict in the message headers and
    /// sets up the message view for it.
    /// </summary>
    internal interface IDlpReadModeFeature
    {
        bool IsMatch(string allHeaders);

        void SetupMessage(_MailItem mailItem, SecureMessageViewModel message, string headers);
    }
}
