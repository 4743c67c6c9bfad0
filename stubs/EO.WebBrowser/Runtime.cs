// Stand-in for EO.WebBrowser.Runtime (the EO browser's licence entry), which no registry here
// serves. The licence text is kept as given: nothing checks it and nothing is unlocked by it.
namespace EO.WebBrowser
{
    public static class Runtime
    {
        private static string license;

        public static void AddLicense(string license)
        {
            Runtime.license = license;
        }
    }
}
