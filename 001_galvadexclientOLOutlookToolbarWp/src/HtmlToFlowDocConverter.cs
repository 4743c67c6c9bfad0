/*
 * Turns an HTML string into a FlowDocument for WPF display. HtmlToXamlConverter produces XAML and
 * XamlReader parses it. Every Hyperlink found in the resulting document is then wired to open its
 * target externally. Conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    public class HtmlToFlowDocConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a string; any other type fails this cast.
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml((string)value, true);
            object flowDocument = XamlReader.Parse(xaml);

            if (flowDocument is FlowDocument flowDocument2) {
                SubscribeToAllHyperlinks(flowDocument2);
            }
            
            return flowDocument;
        }

        private void SubscribeToAllHyperlinks(FlowDocument flowDocument)
        {
            var hyperLinks =
                GetVisuals(flowDocument)
                    .OfType<Hyperlink>();
            foreach (Hyperlink hyperLink in hyperLinks)
                hyperLink.RequestNavigate += LinkRequestNavigate;
        }

        /// <summary>
        /// Walks the logical tree depth-first, yielding each parent before its children; this is
        /// the tree that holds inline Hyperlink elements inside a FlowDocument.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;
                foreach (var descendants in GetVisuals(child))
                    yield return descendants;
            }
        }

        private void LinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only absolute http, https and mailto URIs are passed to the shell to open; relative
            // links and links with other schemes do nothing.
            if (e.Uri != null && e.Uri.IsAbsoluteUri &&
                (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            // Handled is set in every case, so the navigation request goes no further.
            e.Handled = true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
