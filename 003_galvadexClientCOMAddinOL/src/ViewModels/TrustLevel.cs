/*
 * Maps a certificate level and SSL flag to a localized trust label and a matching brush, using the
 * same thresholds in both methods.
 */
using System.Windows.Media;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.ViewModels
{
    public static class TrustLevel
    {
        public static string GetText(int certLevel, bool isSsl)
        {
            string text = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.NotSecure];
            // Strong needs level 10 or more and SSL; otherwise level 3 or more gives Medium, so
            // level 12 without SSL is Medium and level 2 is Not secure.
            if (certLevel >= 10 & isSsl)
            {
                text = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Strong];
            }
            else if (certLevel >= 3)
            {
                text = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Medium];
            }

            return text;
        }

        public static Brush GetBrush(int certLevel, bool isSsl)
        {
            var color = Colors.Red;
            // Same thresholds as GetText: green for strong, dark khaki for medium, red otherwise.
            if (certLevel >= 10 & isSsl)
            {
                color = Colors.Green;
            }
            else if (certLevel >= 3)
            {
                color = Colors.DarkKhaki;
            }

            Brush brush = new SolidColorBrush(color);
            return brush;
        }
    }
}
