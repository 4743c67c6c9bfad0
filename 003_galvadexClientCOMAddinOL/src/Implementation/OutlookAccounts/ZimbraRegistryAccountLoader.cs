using System;
using System.Text;
using Microsoft.Win32;
using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts
{
    public class ZimbraRegistryAccountLoader : IRegistryAccountLoader
    {
        public EOlAccountType AccountType
        {
            get { return Legacy.EOlAccountType.EX; }
        }

        public EOlAccountSubType SubType
        {
            get { return EOlAccountSubType.ZIMBRA; }
        }

        /// <summary>
        /// Zimbra accounts report type EX with subtype ZIMBRA; UserId is whatever follows the last
        /// "smtp" in the cleaned identity.
        /// </summary>
        public bool Find(Microsoft.Win32.RegistryKey profileAccountKey)
        {
            string identity = "";
            byte[] identityBytes = (byte[])profileAccountKey.GetValue("Identity Eid", null);
            if (identityBytes != null)
            {
                identity = Encoding.UTF8.GetString(identityBytes).Replace("\0", string.Empty);
                identity = System.Text.RegularExpressions.Regex.Replace(identity, @"[^\u0020-\u007F]", string.Empty);

                var smtpIndex = identity.ToLower().LastIndexOf("smtp");
                if (smtpIndex > 0)
                {
                    // Skips the four letters of "smtp"; an identity ending in "smtp" leaves an
                    // empty string and is rejected below.
                    identity = identity.Substring(smtpIndex + 4);

                    if (!string.IsNullOrEmpty(identity))
                    {
                        UserId = identity;
                        return true;
                    }
                }
            }
            return false;
        }

        public string UserId { get; private set; }
    }
}
