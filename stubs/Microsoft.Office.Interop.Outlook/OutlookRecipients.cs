// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): recipients of an item
// (Recipients, Recipient), resolved against the session's address book, and address entries
// (AddressEntry, ExchangeUser).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// An address book entry. Type is "SMTP" (Address is the SMTP address) or "EX" (Address is an
    /// X.500 address; GetExchangeUser returns the entry, whose PrimarySmtpAddress is the SMTP
    /// address). PropertyAccessor holds its MAPI properties (PR_EMS_AB_PROXY_ADDRESSES and the like).
    /// </summary>
    public class OutlookAddressEntry : ExchangeUser
    {
        internal OutlookAddressEntry(NamedPropertyMap names, string name, string address, string type, string smtpAddress)
        {
            Name = name;
            Address = address;
            Type = type;
            PrimarySmtpAddress = smtpAddress;
            ID = EntryIds.New();
            Properties = new MapiProperties(names);
            PropertyAccessor = new OutlookPropertyAccessor(Properties, null);
        }

        public string Address { get; private set; }

        public OlAddressEntryUserType AddressEntryUserType
        {
            get
            {
                return IsExchange ? OlAddressEntryUserType.olExchangeUserAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry;
            }
        }

        public OlDisplayType DisplayType
        {
            get { return OlDisplayType.olUser; }
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public string PrimarySmtpAddress { get; private set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        public string Type { get; set; }

        internal MapiProperties Properties { get; private set; }

        internal bool IsExchange
        {
            get { return string.Equals(Type, "EX", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>The entry as an Exchange user, or null when it is not an Exchange entry.</summary>
        public ExchangeUser GetExchangeUser()
        {
            return IsExchange ? this : null;
        }

        public override string ToString()
        {
            return Name + " <" + PrimarySmtpAddress + ">";
        }
    }

    /// <summary>One recipient: a name as typed until Resolve finds its address entry.</summary>
    public class OutlookRecipient : Recipient
    {
        private readonly OutlookNameSpace nameSpace;
        private readonly OutlookRecipients owner;
        private OutlookAddressEntry entry;
        private string name;
        private int type;

        internal OutlookRecipient(OutlookRecipients owner, OutlookNameSpace nameSpace, string name, int type)
        {
            this.owner = owner;
            this.nameSpace = nameSpace;
            this.name = name;
            this.type = type;
        }

        /// <summary>A recipient resolved to an entry; without an owner for CurrentUser and GetRecipientFromID.</summary>
        internal OutlookRecipient(OutlookRecipients owner, OutlookNameSpace nameSpace, OutlookAddressEntry entry, int type)
        {
            this.owner = owner;
            this.nameSpace = nameSpace;
            this.entry = entry;
            name = entry.Name;
            this.type = type;
        }

        /// <summary>The address once resolved; null before.</summary>
        public string Address
        {
            get { return entry == null ? null : entry.Address; }
        }

        public AddressEntry AddressEntry
        {
            get { return entry; }
        }

        public string EntryID
        {
            get { return entry == null ? null : entry.ID; }
        }

        public int Index
        {
            get { return owner == null ? 0 : owner.List.IndexOf(this) + 1; }
        }

        public string Name
        {
            get { return name; }
        }

        public bool Resolved
        {
            get { return entry != null; }
        }

        /// <summary>An OlMailRecipientType number.</summary>
        public int Type
        {
            get
            {
                return type;
            }
            set
            {
                int old = type;
                type = value;
                if (owner != null)
                {
                    owner.Changed(old);
                    owner.Changed(value);
                }
            }
        }

        internal OutlookAddressEntry Entry
        {
            get { return entry; }
        }

        public bool Resolve()
        {
            if (entry == null)
            {
                entry = nameSpace.Resolve(name);
                if (entry != null)
                {
                    name = entry.Name;
                    if (owner != null)
                        owner.Changed(type);
                }
            }
            return entry != null;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>The recipients of an item, 1-based. Changes raise the item's PropertyChange ("To", "CC", "BCC").</summary>
    public class OutlookRecipients : Recipients
    {
        private readonly OutlookNameSpace nameSpace;
        private readonly Action<int> changed;

        internal readonly List<OutlookRecipient> List = new List<OutlookRecipient>();

        internal OutlookRecipients(OutlookNameSpace nameSpace, Action<int> changed)
        {
            this.nameSpace = nameSpace;
            this.changed = changed;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public Recipient this[object Index]
        {
            get
            {
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > List.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return List[position - 1];
            }
        }

        /// <summary>Adds an unresolved To recipient with this name or address.</summary>
        public Recipient Add(string Name)
        {
            var recipient = new OutlookRecipient(this, nameSpace, Name, (int)OlMailRecipientType.olTo);
            List.Add(recipient);
            Changed(recipient.Type);
            return recipient;
        }

        public void Remove(int Index)
        {
            if (Index < 1 || Index > List.Count)
                throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
            int type = List[Index - 1].Type;
            List.RemoveAt(Index - 1);
            Changed(type);
        }

        /// <summary>Resolves every recipient; true when all of them resolved.</summary>
        public bool ResolveAll()
        {
            bool all = true;
            foreach (var recipient in List.ToList())
                all &= recipient.Resolve();
            return all;
        }

        public IEnumerator<Recipient> GetEnumerator()
        {
            return List.Cast<Recipient>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Adds a recipient already resolved to an entry.</summary>
        internal OutlookRecipient Add(OutlookAddressEntry entry, OlMailRecipientType type)
        {
            var recipient = new OutlookRecipient(this, nameSpace, entry, (int)type);
            List.Add(recipient);
            Changed((int)type);
            return recipient;
        }

        /// <summary>The names of the recipients of one type, separated by "; " (as To, CC and BCC read).</summary>
        internal string Names(OlMailRecipientType type)
        {
            return string.Join("; ", List.Where(r => r.Type == (int)type).Select(r => r.Name));
        }

        /// <summary>Replaces the recipients of one type by the names in a ";" separated list.</summary>
        internal void SetNames(OlMailRecipientType type, string names)
        {
            List.RemoveAll(r => r.Type == (int)type);
            foreach (var name in (names ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name.Trim().Length > 0)
                    List.Add(new OutlookRecipient(this, nameSpace, name.Trim(), (int)type));
            }
            Changed((int)type);
        }

        internal void Changed(int type)
        {
            if (changed != null)
                changed(type);
        }
    }
}
