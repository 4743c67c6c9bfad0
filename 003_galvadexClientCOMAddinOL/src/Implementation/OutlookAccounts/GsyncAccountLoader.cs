/*
 * Detects a GSYNC account by scanning the subkeys of a profile account key and taking the first
 * one with non-empty binary "001f6800" data. The bytes are decoded as UTF-16, NULs and characters
 * outside space through DEL are dropped, and the rest becomes UserId. A value whose characters are
 * all dropped still counts as found and leaves UserId empty.
 */
using System;
using System.Text;
using Microsoft.Win32;
using galvadex.Client.COMAddin.OL.Legacy;
using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts
{
    public class GsyncAccountLoader : IRegistryAccountLoader
    {
        public string UserId { get; private set; }

        public EOlAccountType AccountType
        {
            get { return Legacy.EOlAccountType.GSYNC; }
        }

        public EOlAccountSubType SubType
        {
            get { return EOlAccountSubType.NONE; }
        }

        public bool Find(Microsoft.Win32.RegistryKey profileAccountKey)
        {
            foreach (var subKeyName in profileAccountKey.GetSubKeyNames())
            {
                if(!string.IsNullOrEmpty(subKeyName))
                {
                    using (RegistryKey subKey = profileAccountKey.OpenSubKey(subKeyName))
                    {
                        byte[] fullNameBytes = (byte[])subKey.GetValue("001f6800", null);
                        if (fullNameBytes != null && fullNameBytes.Length > 0)
                        {
                            string fullName = Encoding.Unicode.GetString(fullNameBytes).Replace("\0", string.Empty);
                            fullName = Regex.Replace(fullName, "[^\u0020-\u007F]", "");

                            UserId = fullName;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
