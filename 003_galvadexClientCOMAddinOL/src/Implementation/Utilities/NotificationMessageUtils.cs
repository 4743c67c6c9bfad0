using System;
using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Prepares the notification body returned by the service for an Outlook item.
    /// </summary>
    public class NotificationMessageUtils
    {
        private const string CharsetMeta = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">";

        private static readonly Regex HtmlTag = new Regex(@"<html[\s>]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex HeadTag = new Regex(@"<head(\s[^>]*)?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Charset = new Regex(@"<meta[^>]+charset", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Outlook keeps an HTML body as a whole document, and without a declared charset it may
        /// read the service's UTF-8 text in the system code page. A fragment is therefore wrapped
        /// in a document, and a document without a charset gets the UTF-8 declaration in its head.
        /// An empty body is returned unchanged.
        /// </summary>
        public string GetFormatedNotificationMessageBody(string notificationBodyHtml)
        {
            if (string.IsNullOrWhiteSpace(notificationBodyHtml))
            {
                return notificationBodyHtml;
            }

            if (!HtmlTag.IsMatch(notificationBodyHtml))
            {
                return "<html><head>" + CharsetMeta + "</head><body>" + notificationBodyHtml + "</body></html>";
            }

            if (Charset.IsMatch(notificationBodyHtml))
            {
                return notificationBodyHtml;
            }

            var head = HeadTag.Match(notificationBodyHtml);
            if (head.Success)
            {
                return notificationBodyHtml.Insert(head.Index + head.Length, CharsetMeta);
            }

            var html = HtmlTag.Match(notificationBodyHtml);
            var htmlEnd = notificationBodyHtml.IndexOf('>', html.Index);
            return notificationBodyHtml.Insert(htmlEnd + 1, "<head>" + CharsetMeta + "</head>");
        }
    }
}
