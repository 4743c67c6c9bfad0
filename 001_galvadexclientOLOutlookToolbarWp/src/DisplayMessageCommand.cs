using System.Net;
using System.Text.RegularExpressions;
using System.Windows;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Shows a fixed message in a message box, in place of a command the user may not run.
    /// </summary>
    public class DisplayMessageCommand : BasicCommand
    {
        private readonly string title;
        private readonly string text;

        public DisplayMessageCommand(string title, string text)
        {
            this.title = title;
            this.text = text;
        }

        public override void OnExecute(object parameter)
        {
            MessageBox.Show(ToPlainText(text), title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Message texts may hold HTML, which a message box would show as written: line breaks
        /// and paragraph ends become new lines, other tags are dropped and entities decoded.
        /// </summary>
        private static string ToPlainText(string html)
        {
            var text = Regex.Replace(html ?? string.Empty, @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
