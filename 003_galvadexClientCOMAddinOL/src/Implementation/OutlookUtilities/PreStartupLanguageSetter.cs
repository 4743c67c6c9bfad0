using System;
using System.Text.RegularExpressions;
using Infralution.Localization.Wpf;
using System.Diagnostics;
using Microsoft.Win32;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities
{
    public class PreStartupLanguageSetter
    {
        /// <summary>
        /// Walks versions down from the host's own and stops at the first LastUILanguage found, so
        /// the highest matching version wins.
        /// </summary>
        public void SetLanguage()
        {
            // GetMajorVersion returns 0 when the path has no match, so the loop never runs and the
            // culture stays unchanged.
            for (var x = GetMajorVersion(); x > 10; x--)
            {
                //this way it would still work with an unreleased version
                if (x == 13)
                    continue;
                var path = $"SOFTWARE\\Microsoft\\Office\\{x}.0\\Outlook";
                // Opened writable although only read; opening can fail where the user lacks write
                // access to the key.
                using (var office = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (office == null)
                        continue;
                    var lastUiLanguage = office.GetValue("LastUILanguage");
                    if (lastUiLanguage == null)
                        continue;
                    // LastUILanguage is read as an LCID, e.g. 1033 gives en-US; the cast needs a
                    // DWORD value.
                    CultureManager.UICulture = new System.Globalization.CultureInfo((int) lastUiLanguage);
                    break;
                }
            }
        }

        public int GetMajorVersion()
        {
            // Matches the two digits after "Office" in the executable's path, e.g.
            // ...\Office16\OUTLOOK.EXE gives 16.
            var pattern = "Office([0-9]{2})";
            var module = Process.GetCurrentProcess().MainModule;
            var ex = module.FileName;
            var match = Regex.Match(ex, pattern);
            if (match.Success)
            {
                return Int32.Parse(match.Groups[1].Value);
            }

            return 0;
        }
    }
}
