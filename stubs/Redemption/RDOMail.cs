// Stand-in for Redemption (Interop.Redemption, namespace Redemption): RDOMail and what hangs off it
// (recipients, attachments, fields, folders), over the Outlook stand-in's items. An RDOMail is a view
// of an Outlook stand-in mail item: what one writes the other reads. Property tags and DASL names
// map to the item's one property store (see MapiProperties in the Outlook stand-in). As MAPI does,
// Save and Send here raise none of Outlook's events (no Write, no ItemSend).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class RDOMail
    {
        private readonly RDOSession session;

        internal RDOMail(RDOSession session, OutlookMailItem item)
        {
            this.session = session;
            OutlookItem = item;
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments((OutlookAttachments)OutlookItem.Attachments); }
        }

        public string Body
        {
            get { return OutlookItem.Body; }
            set { OutlookItem.Body = value; }
        }

        /// <summary>An OlBodyFormat number.</summary>
        public int BodyFormat
        {
            get { return (int)((_MailItem)OutlookItem).BodyFormat; }
            set { ((_MailItem)OutlookItem).BodyFormat = (OlBodyFormat)value; }
        }

        public string Categories
        {
            get { return OutlookItem.Categories; }
            set { OutlookItem.Categories = value; }
        }

        public string EntryID
        {
            get { return OutlookItem.EntryID; }
        }

        /// <summary>The item's properties by tag or DASL name (the same as this[...]).</summary>
        public RDOFields Fields
        {
            get { return new RDOFields(OutlookItem); }
        }

        public string HTMLBody
        {
            get { return OutlookItem.HTMLBody; }
            set { OutlookItem.HTMLBody = value; }
        }

        /// <summary>The folder the item is in.</summary>
        public object Parent
        {
            get { return new RDOFolder2(session, OutlookItem.Folder); }
        }

        public string ReceivedByEntryID
        {
            get { return OutlookItem.ReceivedByEntryID; }
        }

        public string ReceivedByName
        {
            get { return OutlookItem.ReceivedByName; }
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipients((OutlookRecipients)OutlookItem.Recipients); }
        }

        public RDOAddressEntry Sender
        {
            get
            {
                var sender = (OutlookAddressEntry)OutlookItem.Sender;
                return sender == null ? null : new RDOAddressEntry(sender);
            }
            set
            {
                OutlookItem.SetSender(value == null ? null : value.Entry);
            }
        }

        public string SenderEntryID
        {
            get
            {
                var sender = OutlookItem.Sender;
                return sender == null ? null : sender.ID;
            }
        }

        public RDOSession Session
        {
            get { return session; }
        }

        public bool Sent
        {
            get { return OutlookItem.Sent; }
            set { OutlookItem.MarkSent(value); }
        }

        public DateTime SentOn
        {
            get { return OutlookItem.SentOn; }
            set { OutlookItem.SetSentOn(value); }
        }

        public string Subject
        {
            get { return OutlookItem.Subject; }
            set { OutlookItem.Subject = value; }
        }

        public string To
        {
            get { return OutlookItem.To; }
            set { OutlookItem.To = value; }
        }

        public bool UnRead
        {
            get { return OutlookItem.UnRead; }
            set { OutlookItem.UnRead = value; }
        }

        /// <summary>A property by tag (int or MAPITags) or DASL name; null when the item does not have it.</summary>
        public object this[object PropTag]
        {
            get { return RdoValues.Read(OutlookItem.Properties, PropTag); }
            set { OutlookItem.Properties.Set(PropTag, value); }
        }

        internal OutlookMailItem OutlookItem { get; private set; }

        /// <summary>The tag (id in the high word, no type) of a named property of the set.</summary>
        public int GetIDsFromNames(string GUID, string ID)
        {
            return OutlookItem.Properties.Names.GetId(GUID, ID) << 16;
        }

        /// <summary>Stores the item in its folder (no Write event).</summary>
        public void Save()
        {
            OutlookItem.Store();
        }

        /// <summary>Submits the item: sent now, moved to its sent folder (no ItemSend event).</summary>
        public void Send()
        {
            OutlookItem.Submit();
        }
    }

    /// <summary>The properties of an item by tag or DASL name; a view of the item's property store.</summary>
    public class RDOFields
    {
        private readonly OutlookMailItem item;

        internal RDOFields(OutlookMailItem item)
        {
            this.item = item;
        }

        public object this[object PropTag]
        {
            get { return RdoValues.Read(item.Properties, PropTag); }
            set { item.Properties.Set(PropTag, value); }
        }
    }

    /// <summary>A folder of the store. The mailbox's top has the store's root (FolderPath "") as Parent; the root has none.</summary>
    public class RDOFolder2
    {
        private readonly RDOSession session;

        internal RDOFolder2(RDOSession session, OutlookFolder folder)
        {
            this.session = session;
            Folder = folder;
        }

        public string EntryID
        {
            get { return Folder.EntryID; }
        }

        public string FolderPath
        {
            get { return Folder.FolderPath; }
        }

        public RDOItems Items
        {
            get { return new RDOItems(session, Folder); }
        }

        /// <summary>The parent folder, or null for the store's root.</summary>
        public object Parent
        {
            get
            {
                var parent = Folder.ParentFolder;
                return parent == null ? null : new RDOFolder2(session, parent);
            }
        }

        internal OutlookFolder Folder { get; private set; }
    }

    /// <summary>The items of a folder.</summary>
    public class RDOItems
    {
        private readonly RDOSession session;
        private readonly OutlookFolder folder;

        internal RDOItems(RDOSession session, OutlookFolder folder)
        {
            this.session = session;
            this.folder = folder;
        }

        /// <summary>A new message of the class (IPM.Note) in this folder; it is stored on Save.</summary>
        public RDOMail Add([Optional] object Type)
        {
            string messageClass = Type as string;
            if (messageClass != null && !messageClass.StartsWith("IPM.Note", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only IPM.Note messages can be made here.", "Type");
            var item = folder.Store.NewItem(folder);
            return new RDOMail(session, item);
        }
    }

    /// <summary>The recipients of an item (the same list the Outlook item shows).</summary>
    public class RDORecipients : IEnumerable<RDORecipient>
    {
        private readonly OutlookRecipients recipients;

        internal RDORecipients(OutlookRecipients recipients)
        {
            this.recipients = recipients;
        }

        /// <summary>
        /// Adds a recipient resolved to the address (addrType "SMTP"), of the type given as an
        /// rdoRecipientType or OlMailRecipientType value.
        /// </summary>
        public RDORecipient AddEx(string Name, string Address, string AddrType, [Optional] object Type)
        {
            if (!string.Equals(AddrType ?? "SMTP", "SMTP", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only SMTP recipients can be added.", "AddrType");
            string text = string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
            var recipient = recipients.Add(text);
            if (Type != null && !(Type is System.Reflection.Missing))
                recipient.Type = Convert.ToInt32(Type);
            recipient.Resolve();
            return new RDORecipient((OutlookRecipient)recipient);
        }

        public IEnumerator<RDORecipient> GetEnumerator()
        {
            return recipients.Cast<OutlookRecipient>().Select(r => new RDORecipient(r)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RDORecipient
    {
        private readonly OutlookRecipient recipient;

        internal RDORecipient(OutlookRecipient recipient)
        {
            this.recipient = recipient;
        }

        public string Address
        {
            get { return recipient.Address; }
        }

        /// <summary>The address entry once resolved, else null.</summary>
        public RDOAddressEntry AddressEntry
        {
            get
            {
                var entry = (OutlookAddressEntry)recipient.AddressEntry;
                return entry == null ? null : new RDOAddressEntry(entry);
            }
        }

        public string EntryID
        {
            get { return recipient.EntryID; }
        }

        public bool Resolved
        {
            get { return recipient.Resolved; }
        }

        /// <summary>The SMTP address once resolved, else "".</summary>
        public string SMTPAddress
        {
            get
            {
                var entry = (OutlookAddressEntry)recipient.AddressEntry;
                return entry == null ? "" : entry.PrimarySmtpAddress;
            }
        }

        public bool Resolve([Optional] object ShowDialog, [Optional] object ParentWndHandle)
        {
            return recipient.Resolve();
        }
    }

    /// <summary>The attachments of an item (the same list the Outlook item shows).</summary>
    public class RDOAttachments
    {
        private readonly OutlookAttachments attachments;

        internal RDOAttachments(OutlookAttachments attachments)
        {
            this.attachments = attachments;
        }

        /// <summary>Attaches a copy of the file (as Outlook's Attachments.Add).</summary>
        public RDOAttachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            return new RDOAttachment((OutlookAttachment)attachments.Add(Source, Type, Position, DisplayName));
        }
    }

    public class RDOAttachment
    {
        private const int PR_ATTACH_CONTENT_ID = 0x3712001F;

        private readonly OutlookAttachment attachment;

        internal RDOAttachment(OutlookAttachment attachment)
        {
            this.attachment = attachment;
        }

        /// <summary>PR_ATTACH_CONTENT_ID of the attachment, "" when it has none.</summary>
        public string ContentID
        {
            get { return attachment.Properties.Get(PR_ATTACH_CONTENT_ID) as string ?? ""; }
        }
    }
}
