// Stand-in for Redemption (Interop.Redemption, namespace Redemption): RedemptionLoader, the RDO
// session and its enumerations, as the add-in calls them. The session logs on to the Outlook
// stand-in's session (session.MAPIOBJECT = nameSpace.MAPIOBJECT) and then works on the same
// in-memory store: the same folders, items, property stores, accounts and address book.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoAccountType
    {
        atPOP3 = 1,
        atExchange = 5,
        atEAS = 10
    }

    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6
    }

    public enum rdoRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum RdoPropType
    {
        PT_STRING8 = 30
    }

    /// <summary>MAPI property tags the add-in names.</summary>
    public enum MAPITags
    {
        PR_RECEIVED_BY_EMAIL_ADDRESS = 0x0076001E,
        PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E,
        PR_SEARCH_KEY = 0x300B0102
    }

    /// <summary>Makes Redemption objects without registering the COM library.</summary>
    public static class RedemptionLoader
    {
        public static RDOSession NewRdoSession()
        {
            return new RDOSession();
        }

        public static SafeMailItem NewSafeMailItem()
        {
            return new SafeMailItem();
        }

        public static SafeExplorer NewSafeExplorer()
        {
            return new SafeExplorer();
        }
    }

    public interface IRDOSession
    {
        object MAPIOBJECT { get; set; }
        object GetRDOObjectFromOutlookObject(object OutlookObject, [Optional] object Unused);
    }

    /// <summary>
    /// A Redemption session. Until MAPIOBJECT is set to the Outlook stand-in's session it is not
    /// logged on, and everything but GetRDOObjectFromOutlookObject throws.
    /// </summary>
    public class RDOSession : IRDOSession
    {
        private OutlookNameSpace nameSpace;

        public RDOAccounts Accounts
        {
            get { return new RDOAccounts(LoggedOnSession.AccountList); }
        }

        public RDOAddressBook AddressBook
        {
            get { return new RDOAddressBook(LoggedOnSession); }
        }

        /// <summary>The user of the default account, or null when there is no account.</summary>
        public RDOAddressEntry CurrentUser
        {
            get
            {
                var user = LoggedOnSession.CurrentUser;
                return user == null ? null : new RDOAddressEntry((OutlookAddressEntry)user.AddressEntry);
            }
        }

        /// <summary>The Outlook session's OlExchangeConnectionMode, as a number.</summary>
        public int ExchangeConnectionMode
        {
            get { return (int)LoggedOnSession.ExchangeConnectionMode; }
        }

        /// <summary>The MAPI session; set it to NameSpace.MAPIOBJECT of the Outlook stand-in to log on.</summary>
        public object MAPIOBJECT
        {
            get
            {
                return nameSpace;
            }
            set
            {
                var session = value as OutlookNameSpace;
                if (session == null)
                    throw new ArgumentException("MAPIOBJECT must be the MAPIOBJECT of an Outlook session.");
                nameSpace = session;
            }
        }

        public string ProfileName
        {
            get { return LoggedOnSession.CurrentProfileName; }
        }

        public RDOStores Stores
        {
            get { return new RDOStores(new[] { new RDOStore(LoggedOnSession.Store) }); }
        }

        internal OutlookNameSpace LoggedOnSession
        {
            get
            {
                if (nameSpace == null)
                    throw new COMException("The session is not logged on (set MAPIOBJECT first).", unchecked((int)0x80040111));
                return nameSpace;
            }
        }

        public bool CompareEntryIDs(string EntryID1, string EntryID2)
        {
            return string.Equals(EntryID1, EntryID2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The folder at a path such as "\\Mailbox\Sent Items"; null when there is none.</summary>
        public RDOFolder2 GetFolderFromPath(string Path)
        {
            var folder = LoggedOnSession.GetFolderFromPath(Path) as OutlookFolder;
            return folder == null ? null : new RDOFolder2(this, folder);
        }

        public RDOFolder2 GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder2(this, LoggedOnSession.Store.GetDefaultFolder((OlDefaultFolders)(int)FolderType));
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, [Optional] object EntryIDStore, [Optional] object Flags)
        {
            return new RDOMail(this, (OutlookMailItem)LoggedOnSession.GetItemFromID(EntryIDMessage));
        }

        /// <summary>
        /// The RDO object over an Outlook stand-in object: RDOMail for a mail item, RDOAttachment for
        /// an attachment.
        /// </summary>
        public object GetRDOObjectFromOutlookObject(object OutlookObject, [Optional] object Unused)
        {
            var item = OutlookObject as OutlookMailItem;
            if (item != null)
                return new RDOMail(this, item);
            var attachment = OutlookObject as OutlookAttachment;
            if (attachment != null)
                return new RDOAttachment(attachment);
            throw new ArgumentException("Not an object of the Outlook stand-in: " + (OutlookObject == null ? "null" : OutlookObject.GetType().FullName));
        }
    }

    /// <summary>The accounts of the profile.</summary>
    public class RDOAccounts : IEnumerable<RDOAccount>
    {
        private readonly List<RDOAccount> list;

        internal RDOAccounts(IEnumerable<OutlookAccount> accounts)
        {
            list = accounts.Select(a => new RDOAccount(a)).ToList();
        }

        public IEnumerator<RDOAccount> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A mail account: Exchange accounts are atExchange, the others atPOP3.</summary>
    public class RDOAccount
    {
        private readonly OutlookAccount account;

        internal RDOAccount(OutlookAccount account)
        {
            this.account = account;
        }

        public rdoAccountType AccountType
        {
            get { return account.IsExchange ? rdoAccountType.atExchange : rdoAccountType.atPOP3; }
        }

        public RDOAddressEntry CurrentUser
        {
            get { return new RDOAddressEntry(account.AddressEntry); }
        }
    }

    /// <summary>The stores of the profile (the Outlook stand-in has one).</summary>
    public class RDOStores : IEnumerable
    {
        private readonly List<RDOStore> list;

        internal RDOStores(IEnumerable<RDOStore> stores)
        {
            list = stores.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class RDOStore
    {
        private readonly OutlookStore store;

        internal RDOStore(OutlookStore store)
        {
            this.store = store;
        }

        public string EntryID
        {
            get { return store.StoreID; }
        }
    }

    /// <summary>The session's address book: the Outlook stand-in's address entries.</summary>
    public class RDOAddressBook
    {
        private readonly OutlookNameSpace nameSpace;

        internal RDOAddressBook(OutlookNameSpace nameSpace)
        {
            this.nameSpace = nameSpace;
        }

        public RDOAddressEntry GetAddressEntryFromID(string EntryID)
        {
            return new RDOAddressEntry((OutlookAddressEntry)nameSpace.GetAddressEntryFromID(EntryID));
        }

        /// <summary>The entries a name or address resolves to (none or one here).</summary>
        public RDOAddressEntries ResolveNameEx(string Name)
        {
            var entry = nameSpace.Resolve(Name);
            return new RDOAddressEntries(entry == null ? new RDOAddressEntry[0] : new[] { new RDOAddressEntry(entry) });
        }
    }

    public class RDOAddressEntries
    {
        private readonly List<RDOAddressEntry> list;

        internal RDOAddressEntries(IEnumerable<RDOAddressEntry> entries)
        {
            list = entries.ToList();
        }

        /// <summary>The first entry, or null when there is none.</summary>
        public RDOAddressEntry GetFirst()
        {
            return list.FirstOrDefault();
        }
    }

    /// <summary>
    /// An address entry of the Outlook stand-in's address book; EntryID is the Outlook entry's ID.
    /// The indexer reads and writes the entry's MAPI properties by tag or DASL name.
    /// </summary>
    public class RDOAddressEntry
    {
        internal RDOAddressEntry(OutlookAddressEntry entry)
        {
            Entry = entry;
        }

        public string Address
        {
            get { return Entry.Address; }
        }

        /// <summary>The part of the SMTP address before the "@".</summary>
        public string Alias
        {
            get
            {
                string smtp = Entry.PrimarySmtpAddress ?? "";
                int at = smtp.IndexOf('@');
                return at < 0 ? smtp : smtp.Substring(0, at);
            }
        }

        public string EntryID
        {
            get { return Entry.ID; }
        }

        public string SMTPAddress
        {
            get { return Entry.PrimarySmtpAddress; }
        }

        public object this[object PropTag]
        {
            get { return RdoValues.Read(Entry.Properties, PropTag); }
            set { Entry.Properties.Set(PropTag, value); }
        }

        internal OutlookAddressEntry Entry { get; private set; }
    }

    /// <summary>How Redemption hands back property values: arrays (binary, multi-valued) as object[].</summary>
    internal static class RdoValues
    {
        public static object Read(MapiProperties properties, object propTag)
        {
            object value = properties.Get(propTag);
            var bytes = value as byte[];
            if (bytes != null)
                return bytes.Cast<object>().ToArray();
            var array = value as Array;
            if (array != null && !(value is object[]))
                return array.Cast<object>().ToArray();
            return value;
        }
    }
}
