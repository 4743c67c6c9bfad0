// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the MAPI NameSpace
// (Session) of the in-memory Outlook, with its store, accounts, master category list and address
// book (one AddressEntry per address, found again by its ID).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The session: one store, the accounts, the categories and the address book. MAPIOBJECT is the
    /// session itself; the Redemption stand-in logs on with it.
    /// </summary>
    public class OutlookNameSpace : NameSpace
    {
        private readonly OutlookAccounts accounts = new OutlookAccounts();
        private readonly OutlookCategories categories = new OutlookCategories();
        private readonly List<OutlookAddressEntry> addressBook = new List<OutlookAddressEntry>();

        internal OutlookNameSpace(OutlookApplication application, string profileName, string storeName)
        {
            Application = application;
            CurrentProfileName = profileName;
            Store = new OutlookStore(this, storeName);
            ExchangeConnectionMode = OlExchangeConnectionMode.olNoExchange;
        }

        public OutlookApplication Application { get; private set; }

        public Accounts Accounts
        {
            get { return accounts; }
        }

        public Categories Categories
        {
            get { return categories; }
        }

        public string CurrentProfileName { get; private set; }

        /// <summary>The user of the first account, or null while there is no account.</summary>
        public Recipient CurrentUser
        {
            get
            {
                var account = DefaultAccount;
                return account == null ? null : new OutlookRecipient(null, this, account.AddressEntry, (int)OlMailRecipientType.olTo);
            }
        }

        /// <summary>Set by the host; olNoExchange until then.</summary>
        public OlExchangeConnectionMode ExchangeConnectionMode { get; set; }

        public object MAPIOBJECT
        {
            get { return this; }
        }

        public OutlookStore Store { get; private set; }

        internal OutlookAccount DefaultAccount
        {
            get { return accounts.List.FirstOrDefault(); }
        }

        internal IEnumerable<OutlookAccount> AccountList
        {
            get { return accounts.List; }
        }

        /// <summary>
        /// Adds a mail account (the first one added is the default). An Exchange account's address
        /// entry has type "EX" and an X.500 address, with the SMTP address as PrimarySmtpAddress.
        /// </summary>
        public OutlookAccount AddAccount(string smtpAddress, string displayName = null, bool exchange = false)
        {
            if (string.IsNullOrEmpty(smtpAddress) || smtpAddress.IndexOf('@') < 0)
                throw new ArgumentException("An account needs an SMTP address.", "smtpAddress");
            if (accounts.List.Any(a => string.Equals(a.SmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("There is already an account for " + smtpAddress + ".", "smtpAddress");
            string name = string.IsNullOrEmpty(displayName) ? smtpAddress : displayName;
            OutlookAddressEntry entry;
            if (exchange)
            {
                string alias = smtpAddress.Substring(0, smtpAddress.IndexOf('@'));
                string x500 = "/o=ExchangeLabs/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=" + alias;
                entry = AddEntry(name, x500, "EX", smtpAddress);
            }
            else
            {
                entry = FindEntryBySmtp(smtpAddress) ?? AddEntry(name, smtpAddress, "SMTP", smtpAddress);
            }
            var account = new OutlookAccount(smtpAddress, name, exchange, entry) { DeliveryStore = Store };
            accounts.List.Add(account);
            return account;
        }

        public AddressEntry GetAddressEntryFromID(string ID)
        {
            var entry = FindEntryByID(ID);
            if (entry == null)
                throw EntryIds.NotFound("address entry " + ID);
            return entry;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return Store.GetDefaultFolder(FolderType);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder)
        {
            var folder = Store.FindFolderByID(EntryIDFolder);
            if (folder == null || folder == Store.RootFolder)
                throw EntryIds.NotFound("folder " + EntryIDFolder);
            return folder;
        }

        /// <summary>The folder with this FolderPath ("\\Mailbox\Inbox"), or null.</summary>
        public MAPIFolder GetFolderFromPath(string Path)
        {
            var folder = Store.FindFolderByPath(Path ?? "");
            return folder == Store.RootFolder ? null : folder;
        }

        public object GetItemFromID(string EntryIDItem)
        {
            var item = string.IsNullOrEmpty(EntryIDItem) ? null : Store.FindItemByID(EntryIDItem);
            if (item == null)
                throw EntryIds.NotFound("item " + EntryIDItem);
            return item;
        }

        public Recipient GetRecipientFromID(string EntryID)
        {
            var entry = FindEntryByID(EntryID);
            if (entry == null)
                throw EntryIds.NotFound("recipient " + EntryID);
            return new OutlookRecipient(null, this, entry, (int)OlMailRecipientType.olTo);
        }

        internal OutlookAddressEntry FindEntryByID(string id)
        {
            return addressBook.FirstOrDefault(e => string.Equals(e.ID, id, StringComparison.OrdinalIgnoreCase));
        }

        internal OutlookAddressEntry FindEntryBySmtp(string smtpAddress)
        {
            return addressBook.FirstOrDefault(e => string.Equals(e.PrimarySmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase));
        }

        internal IEnumerable<OutlookAddressEntry> AddressBook
        {
            get { return addressBook; }
        }

        /// <summary>
        /// The address entry a name resolves to, or null: "Name &lt;address&gt;" or an SMTP address
        /// (an entry is added for a new address), an X.500 address, or the display name of a known
        /// entry.
        /// </summary>
        internal OutlookAddressEntry Resolve(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            string name = null;
            string address = text;
            int open = text.LastIndexOf('<');
            if (open >= 0 && text.EndsWith(">"))
            {
                name = text.Substring(0, open).Trim().Trim('"');
                address = text.Substring(open + 1, text.Length - open - 2).Trim();
            }
            if (address.StartsWith("/o=", StringComparison.OrdinalIgnoreCase))
                return addressBook.FirstOrDefault(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase));
            if (address.IndexOf('@') > 0)
            {
                return FindEntryBySmtp(address)
                    ?? AddEntry(string.IsNullOrEmpty(name) ? address : name, address, "SMTP", address);
            }
            return addressBook.FirstOrDefault(e => string.Equals(e.Name, text, StringComparison.OrdinalIgnoreCase));
        }

        private OutlookAddressEntry AddEntry(string name, string address, string type, string smtpAddress)
        {
            var entry = new OutlookAddressEntry(Store.NamedProperties, name, address, type, smtpAddress);
            addressBook.Add(entry);
            return entry;
        }
    }

    /// <summary>A mail account: its SMTP address and the address entry of its user.</summary>
    public class OutlookAccount : Account
    {
        internal OutlookAccount(string smtpAddress, string displayName, bool exchange, OutlookAddressEntry addressEntry)
        {
            SmtpAddress = smtpAddress;
            DisplayName = displayName;
            IsExchange = exchange;
            AddressEntry = addressEntry;
        }

        public string SmtpAddress { get; private set; }

        /// <summary>The store the account's mail is delivered to: the profile's one store.</summary>
        public Store DeliveryStore { get; internal set; }

        public string DisplayName { get; private set; }

        public bool IsExchange { get; private set; }

        public OlAccountType AccountType
        {
            get { return IsExchange ? OlAccountType.olExchange : OlAccountType.olPop3; }
        }

        public OutlookAddressEntry AddressEntry { get; private set; }

        public override string ToString()
        {
            return SmtpAddress;
        }
    }

    /// <summary>The accounts, 1-based.</summary>
    public class OutlookAccounts : Accounts
    {
        internal readonly List<OutlookAccount> List = new List<OutlookAccount>();

        public int Count
        {
            get { return List.Count; }
        }

        public Account this[object Index]
        {
            get
            {
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > List.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return List[position - 1];
            }
        }
    }

    /// <summary>One entry of the master category list.</summary>
    public class OutlookCategory : Category
    {
        internal OutlookCategory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>An OlCategoryColor number (23 is dark blue).</summary>
        public int Color { get; set; }
    }

    /// <summary>The master category list; the indexer takes a 1-based position or a name (null if absent).</summary>
    public class OutlookCategories : Categories
    {
        private readonly List<OutlookCategory> list = new List<OutlookCategory>();

        public Category this[object Index]
        {
            get
            {
                string name = Index as string;
                if (name != null)
                    return list.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > list.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return list[position - 1];
            }
        }

        public Category Add(string Name)
        {
            if (this[Name] != null)
                throw new COMException("A category named " + Name + " already exists.", unchecked((int)0x80020009));
            var category = new OutlookCategory(Name);
            list.Add(category);
            return category;
        }
    }
}
