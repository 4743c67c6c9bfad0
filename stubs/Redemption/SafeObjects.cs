// Stand-in for Redemption (Interop.Redemption, namespace Redemption): the Safe* objects, which wrap
// an Outlook object (set Item) and reach its MAPI side: SafeMailItem over an Outlook stand-in mail
// item (its property store, its recipients), SafeExplorer over an explorer. Redemption's own
// address entry class is named SafeAddressEntry here, not AddressEntry: files that import both
// Redemption and the Outlook interop name Outlook's AddressEntry bare.
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class SafeMailItem
    {
        private OutlookMailItem item;

        /// <summary>The wrapped Outlook mail item.</summary>
        public object Item
        {
            get
            {
                return item;
            }
            set
            {
                // Null detaches the wrapper, as Redemption allows.
                var mail = value as OutlookMailItem;
                if (mail == null && value != null)
                    throw new ArgumentException("Item must be a mail item of the Outlook stand-in.");
                item = mail;
            }
        }

        /// <summary>Whether the item has changes not yet saved.</summary>
        public bool IsDirty
        {
            get { return !Wrapped.Saved; }
        }

        public SafeRecipients Recipients
        {
            get { return new SafeRecipients((OutlookRecipients)Wrapped.Recipients); }
        }

        /// <summary>A property by tag; null when the item does not have it. Setting null removes it.</summary>
        [System.Runtime.CompilerServices.IndexerName("Fields")]
        public object this[int PropTag]
        {
            get { return RdoValues.Read(Wrapped.Properties, PropTag); }
            set { Wrapped.Properties.Set(PropTag, value); }
        }

        /// <summary>The tag (id in the high word, no type) of a named property of the set.</summary>
        public int GetIDsFromNames(string GUID, string ID)
        {
            return Wrapped.Properties.Names.GetId(GUID, ID) << 16;
        }

        private OutlookMailItem Wrapped
        {
            get
            {
                if (item == null)
                    throw new COMException("Item is not set.", unchecked((int)0x80004003));
                return item;
            }
        }
    }

    public class SafeRecipients
    {
        private readonly OutlookRecipients recipients;

        internal SafeRecipients(OutlookRecipients recipients)
        {
            this.recipients = recipients;
        }

        public int Count
        {
            get { return recipients.Count; }
        }

        /// <summary>The recipient at the 1-based position.</summary>
        public SafeRecipient Item(object Index)
        {
            return new SafeRecipient((OutlookRecipient)recipients[Index]);
        }
    }

    public class SafeRecipient
    {
        private readonly OutlookRecipient recipient;

        internal SafeRecipient(OutlookRecipient recipient)
        {
            this.recipient = recipient;
        }

        public string Address
        {
            get { return recipient.Address; }
        }

        /// <summary>The address entry once resolved, else null.</summary>
        public SafeAddressEntry AddressEntry
        {
            get
            {
                var entry = (OutlookAddressEntry)recipient.AddressEntry;
                return entry == null ? null : new SafeAddressEntry(entry);
            }
        }

        public string Name
        {
            get { return recipient.Name; }
        }

        public bool Resolved
        {
            get { return recipient.Resolved; }
        }

        /// <summary>An OlMailRecipientType number.</summary>
        public int Type
        {
            get { return recipient.Type; }
            set { recipient.Type = value; }
        }

        public bool Resolve([Optional] object ShowDialog)
        {
            return recipient.Resolve();
        }
    }

    /// <summary>Redemption's AddressEntry (the address entry of a Safe* recipient).</summary>
    public class SafeAddressEntry
    {
        private readonly OutlookAddressEntry entry;

        internal SafeAddressEntry(OutlookAddressEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>An OlDisplayType number.</summary>
        public int DisplayType
        {
            get { return (int)entry.DisplayType; }
        }

        public string SMTPAddress
        {
            get { return entry.PrimarySmtpAddress; }
        }

        /// <summary>"SMTP" or "EX".</summary>
        public string Type
        {
            get { return entry.Type; }
        }
    }

    public class SafeExplorer
    {
        private OutlookExplorer explorer;

        /// <summary>The wrapped Outlook explorer.</summary>
        public object Item
        {
            get
            {
                return explorer;
            }
            set
            {
                var wrapped = value as OutlookExplorer;
                if (wrapped == null)
                    throw new ArgumentException("Item must be an explorer of the Outlook stand-in.");
                explorer = wrapped;
            }
        }

        /// <summary>Throws the explorer's inline response away; the in-memory Outlook's explorers have none.</summary>
        public void ActiveInlineResponseDiscard()
        {
            if (explorer == null)
                throw new COMException("Item is not set.", unchecked((int)0x80004003));
        }
    }
}
