using System;

namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>Address forms of mail client accounts.</summary>
    public static class CMailClientAccount
    {
        /// <summary>
        /// Whether the address is in Exchange's own (X.500/legacy DN) form, such as
        /// "/o=Org/ou=Group/cn=Recipients/cn=user", rather than an SMTP address.
        /// </summary>
        public static bool IsExchangeFmt(string sAddress)
        {
            if (string.IsNullOrEmpty(sAddress))
                return false;
            var address = sAddress.Trim();
            return address.StartsWith("/o=", StringComparison.OrdinalIgnoreCase)
                || address.StartsWith("ex:", StringComparison.OrdinalIgnoreCase)
                || address.IndexOf("/cn=", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
