// Stand-in for the MAPI helper library the add-in calls on Outlook versions before 2007
// (namespace MAPIUtils): only GetProfileName, which answers the default MAPI profile recorded in
// the registry, the profile such an Outlook logs on to.
using Microsoft.Win32;

namespace MAPIUtils
{
    public static class Mapi
    {
        private const string ProfilesKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";

        public static string GetProfileName()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ProfilesKey))
            {
                return key?.GetValue("DefaultProfile") as string;
            }
        }
    }
}
