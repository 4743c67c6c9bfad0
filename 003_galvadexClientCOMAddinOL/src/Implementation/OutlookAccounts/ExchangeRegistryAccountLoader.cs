/*
 * Detects an Exchange account from a profile's "Identity Eid" registry bytes. They are read as
 * UTF-8, NULs and every character outside space through DEL are removed, and the text must contain
 * "/cn=" after its first character. UserId becomes the text from the last "/o=" onward, or the
 * whole text if "/o=" is absent or at index 0.
 */
using System;
using System.Text;
using Microsoft.Win32;
using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts
{
    public class ExchangeRegistryAccountLoader : IRegistryAccountLoader
    {
        public bool Find(Microsoft.Win32.RegistryKey profileAccountKey)
        {
            string identity = "";
            byte[] identityBytes = (byte[])profileAccountKey.GetValue("Identity Eid", null);
            if (identityBytes != null)
            {
                identity = Encoding.UTF8.GetString(identityBytes).Replace("\0", string.Empty);
                identity = System.Text.RegularExpressions.Regex.Replace(identity, @"[^\u0020-\u007F]", string.Empty);

                // Matching uses a lowercased copy but keeps the original case, e.g.
                // "xx/O=Org/cn=Recipients/cn=joe" has "/cn=" at a positive index and "/o=" at 2,
                // so UserId is "/O=Org/cn=Recipients/cn=joe".
                var cnIndex = identity.ToLower().LastIndexOf("/cn=");
                if (cnIndex > 0)
                {
                    cnIndex = identity.ToLower().LastIndexOf("/o=");
                    if (cnIndex > 0)
                    {
                        identity = identity.Substring(cnIndex);
                    }

                    UserId = identity;
                    return true;
                }
            }
            return false;
        }

        public string UserId { get; private set; }


        public EOlAccountType AccountType
        {
            get { return Legacy.EOlAccountType.EX; }
        }

        public EOlAccountSubType SubType
        {
            get { return EOlAccountSubType.NONE; }
        }
    }
}
