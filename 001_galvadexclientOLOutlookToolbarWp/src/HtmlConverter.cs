/*
 * Makes bound text a complete HTML document by wrapping fragments in html, head and body tags;
 * non-string values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    public class HtmlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            if (str == null)
            {
                return value;
            }

            // The prefix test is case-sensitive, so text starting with "<HTML" is wrapped again.
            if (str.StartsWith("<html"))
            {
                return value;
            }

            return $"<html><head></head><body>{str}</body></html>";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
