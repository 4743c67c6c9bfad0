using System;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Fixed settings read by the add-in; every value is a compile-time constant or a getter
    /// returning a literal.
    /// </summary>
    public static class Configuration
    {
        // Used to locate the ToolbarModule for instantiation.
        public const string AddinModuleProgId = "OutlookToolbar.AddinModule";

        // specifies the duration for a cancellation token used during client-api communications.
        public static double CancellationTokenDuration { get { return 20.0; } } // 20 seconds

        // Help support page
        public static String HelpPageUrl { get { return "http://help.vendor.example";  } }

        // IdProxy url
        public static string IdProxyUrl { get { return "https://auth.vendor.example/"; } }

        // max remote file size upload
        public static Int64 MaxUpload5GB { get { return 5368709120; } }
    }
}
