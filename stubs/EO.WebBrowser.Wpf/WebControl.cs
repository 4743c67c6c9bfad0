// Stand-in for EO.Wpf (assembly EO.WebBrowser.Wpf: the EO browser's WPF control), which no
// registry here serves. Only the members the XAML and code of the add-in and the UI library use.
// The control holds a view and draws nothing; the view is the plain stand-in view.
using System.Windows;

namespace EO.Wpf
{
    /// <summary>
    /// The element a view is shown in. It starts with a view of its own, which XAML or code may
    /// replace.
    /// </summary>
    public class WebControl : FrameworkElement
    {
        public WebControl()
        {
            WebView = new WebView();
        }

        public EO.WebBrowser.WebView WebView { get; set; }
    }

    /// <summary>
    /// The view as XAML names it; the same as EO.WebBrowser.WebView.
    /// </summary>
    public class WebView : EO.WebBrowser.WebView
    {
    }
}
