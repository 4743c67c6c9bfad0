using System;
using System.Text;
using System.Web;
using System.Windows.Media;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// The HTML body shown in place of a secure message that can no longer be opened (expired,
    /// recalled, deleted): a coloured icon, the subject and sender of the item, and a notice.
    /// </summary>
    public static class StandardInfoTemplate
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The notice text is HTML-encoded but otherwise kept as given, so a "{0}" placeholder in
        /// it survives for a later string.Format (the expired notice fills in the expiry date).
        /// Text taken from the item is written with braces as character references, and the
        /// markup itself holds no braces, so that format call only sees the notice's placeholder.
        /// </summary>
        public static string Apply(_MailItem mailItem, SecureMessageViewModel message, string iconName, Brush color, string text)
        {
            var subject = message?.Subject;
            var sender = message?.Details?.Sender;
            try
            {
                if (string.IsNullOrEmpty(subject)) subject = mailItem?.Subject;
                if (string.IsNullOrEmpty(sender)) sender = mailItem?.SenderName;
            }
            catch (System.Exception ex)
            {
                logger.Warn(ex, "Can't read subject or sender of the mail item.");
            }

            var colour = ToHtmlColour(color);
            var html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head>");
            html.Append("<body style=\"font-family: Arial, sans-serif; font-size: 10pt; color: #444444;\">");
            html.Append("<table cellpadding=\"8\" cellspacing=\"0\" style=\"border: 1px solid ").Append(colour).Append(";\"><tr>");
            html.Append("<td valign=\"top\" style=\"font-size: 24pt; color: ").Append(colour).Append(";\" title=\"")
                .Append(Encode(iconName)).Append("\">").Append(Glyph(iconName)).Append("</td>");
            html.Append("<td valign=\"top\">");
            if (!string.IsNullOrEmpty(subject))
            {
                html.Append("<div style=\"font-weight: bold;\">").Append(Encode(subject)).Append("</div>");
            }
            if (!string.IsNullOrEmpty(sender))
            {
                html.Append("<div style=\"color: #777777;\">").Append(Encode(sender)).Append("</div>");
            }
            html.Append("<p style=\"color: ").Append(colour).Append(";\">").Append(HttpUtility.HtmlEncode(text ?? string.Empty)).Append("</p>");
            html.Append("</td></tr></table></body></html>");
            return html.ToString();
        }

        /// <summary>
        /// The icon is drawn with a character of the body's font, so the notice needs no image
        /// attachment; unknown names fall back to an information sign.
        /// </summary>
        private static string Glyph(string iconName)
        {
            switch ((iconName ?? string.Empty).ToLowerInvariant())
            {
                case "expired":
                    return "&#8987;";
                case "recall":
                    return "&#8617;";
                case "trash-bin":
                    return "&#128465;";
                case "caution":
                    return "&#9888;";
                default:
                    return "&#8505;";
            }
        }

        /// <summary>
        /// A solid brush gives its colour as #RRGGBB; any other brush (or none) the text grey.
        /// </summary>
        private static string ToHtmlColour(Brush brush)
        {
            if (brush is SolidColorBrush solid)
            {
                var c = solid.Color;
                return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            return "#444444";
        }

        private static string Encode(string value)
        {
            return HttpUtility.HtmlEncode(value ?? string.Empty).Replace("{", "&#123;").Replace("}", "&#125;");
        }
    }
}
