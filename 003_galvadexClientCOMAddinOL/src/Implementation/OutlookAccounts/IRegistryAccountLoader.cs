using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Win32;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts
{
    /// <summary>
    /// Reads one kind of Outlook account from the profile's account key in the registry.
    /// </summary>
    public interface IRegistryAccountLoader
    {
        /// <summary>
        /// True when the key holds an account of this kind; UserId is then set.
        /// </summary>
        bool Find(RegistryKey profileAccountKey);

        string UserId { get; }

        EOlAccountType AccountType { get; }

        EOlAccountSubType SubType { get; }
    }
}
