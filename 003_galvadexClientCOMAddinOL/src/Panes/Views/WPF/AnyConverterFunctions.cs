using System;
using System.IO.Packaging;
using System.Threading;
using NLog;

namespace galvadex.Client.COMAddin.OL.Panes.Views.WPF
{
    /// <summary>
    /// Prepares WPF for the pane's views inside Outlook. The views and their converters load the
    /// UI library's resources by pack URI ("/Toolbar.Ui;component/..."); the "pack" scheme is
    /// registered by WPF's packaging support, which a host without a WPF Application has not
    /// started, so URIs of that scheme fail to parse until it is.
    /// </summary>
    public static class AnyConverterFunctions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static int initialized;

        /// <summary>
        /// Runs once; later calls return at once, so every path that may create a view calls it.
        /// </summary>
        public static void Initialize()
        {
            if (Interlocked.Exchange(ref initialized, 1) == 1)
            {
                return;
            }

            // Reading the scheme runs PackUriHelper's static constructor, which registers it.
            var scheme = PackUriHelper.UriSchemePack;
            logger.Debug($"URI scheme \"{scheme}\" registered: {UriParser.IsKnownScheme(scheme)}.");
        }
    }
}
