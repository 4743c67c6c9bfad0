using System;
using System.Text;
using Microsoft.Win32;
using galvadex.Client.COMAddin.OL.Legacy;
using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts
{
    public class NoEmailHTTPAccountLoader : IRegistryAccountLoader
    {
        /// <summary>
        /// Matches only hotmail.com and live.com; group 1 is the local part after "smtp", group 2
        /// the domain.
        /// </summary>
        private static Regex regEx = new Regex("smtp([^@]+)@(hotmail|live).com", RegexOptions.IgnoreCase);

        public string UserId { get; private set; }

        public EOlAccountType AccountType
        {
            get { return Legacy.EOlAccountType.HTTP; }
        }

        public EOlAccountSubType SubType
        {
            get { return EOlAccountSubType.NONE; }
        }

        public bool Find(Microsoft.Win32.RegistryKey profileAccountKey)
        {
            string identity = "";
            byte[] identityBytes = (byte[])profileAccountKey.GetValue("Identity Eid", null);
            if (identityBytes != null)
            {
                identity = Encoding.UTF8.GetString(identityBytes).Replace("\0", string.Empty);
                identity = Regex.Replace(identity, @"[^\u0020-\u007F]", string.Empty);

                var match = regEx.Match(identity);
                if (match != null && match.Success)
                {
                    // The address is rebuilt from the groups, so the result always ends in ".com"
                    // with the matched domain's casing.
                    UserId = string.Format("{0}@{1}.com", match.Groups[1].ToString(), match.Groups[2].ToString());
                    return true;
                }
            }
            return false;
        }
    }
}
