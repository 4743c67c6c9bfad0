// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): a mail item of the
// in-memory Outlook. Save raises Write (cancellable) and keeps the item in its folder (Drafts for a
// new one); Send raises Application.ItemSend (cancellable) and then moves the item to Sent Items;
// Reply, ReplyAll and Forward raise their events (cancellable) and return the new item; Close
// raises Close; Delete raises BeforeDelete and moves the item to Deleted Items. Property changes
// raise PropertyChange, user property changes CustomPropertyChange. The item events are reached
// through ItemEvents_10_Event, as in the real interop.
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class OutlookMailItem : MailItem
    {
        /// <summary>What Outlook returns for a date that is not set.</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly OutlookNameSpace nameSpace;
        private readonly OutlookRecipients recipients;
        private readonly OutlookRecipients replyRecipients;
        private readonly OutlookAttachments attachments;
        private readonly OutlookUserProperties userProperties;
        private readonly OutlookPropertyAccessor propertyAccessor;

        private OutlookFolder folder;
        private bool stored;
        private string entryId;
        private string subject = "";
        private string body = "";
        private string htmlBody;
        private OlBodyFormat bodyFormat = OlBodyFormat.olFormatHTML;
        private string categories;
        private string conversationIndex;
        private string conversationTopic;
        private bool originatorDeliveryReportRequested;
        private bool readReceiptRequested;
        private bool saved;
        private bool sent;
        private DateTime sentOn = NoDate;
        private DateTime receivedTime = NoDate;
        private OutlookAddressEntry sender;
        private OutlookAccount sendUsingAccount;
        private OutlookFolder saveSentMessageFolder;
        private OutlookInspector inspector;

        private ItemEvents_10_BeforeDeleteEventHandler beforeDelete;
        private ItemEvents_10_CloseEventHandler close;
        private ItemEvents_10_CustomPropertyChangeEventHandler customPropertyChange;
        private ItemEvents_10_ForwardEventHandler forward;
        private ItemEvents_10_PropertyChangeEventHandler propertyChange;
        private ItemEvents_10_ReplyEventHandler reply;
        private ItemEvents_10_ReplyAllEventHandler replyAll;
        private ItemEvents_10_WriteEventHandler write;

        /// <summary>A new, unsaved item that will be saved into the folder.</summary>
        internal OutlookMailItem(OutlookNameSpace nameSpace, OutlookFolder folder)
        {
            this.nameSpace = nameSpace;
            this.folder = folder;
            var store = nameSpace.Store;
            Properties = new MapiProperties(store.NamedProperties);
            recipients = new OutlookRecipients(nameSpace, RecipientsChanged);
            replyRecipients = new OutlookRecipients(nameSpace, type => Changed("ReplyRecipientNames"));
            attachments = new OutlookAttachments(store, () => Changed("Attachments"));
            userProperties = new OutlookUserProperties(Properties, CustomPropertyChanged);
            propertyAccessor = new OutlookPropertyAccessor(Properties, () => saved = false);
            conversationIndex = NewConversationIndex();
            Properties.Set(PR_SEARCH_KEY, Guid.NewGuid().ToByteArray());
        }

        internal const int PR_SEARCH_KEY = 0x300B0102;
        internal const int PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;
        internal const int PR_RECEIVED_BY_EMAIL_ADDRESS = 0x0076001E;

        event ItemEvents_10_BeforeDeleteEventHandler ItemEvents_10_Event.BeforeDelete
        {
            add { beforeDelete += value; }
            remove { beforeDelete -= value; }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        event ItemEvents_10_CustomPropertyChangeEventHandler ItemEvents_10_Event.CustomPropertyChange
        {
            add { customPropertyChange += value; }
            remove { customPropertyChange -= value; }
        }

        event ItemEvents_10_ForwardEventHandler ItemEvents_10_Event.Forward
        {
            add { forward += value; }
            remove { forward -= value; }
        }

        event ItemEvents_10_PropertyChangeEventHandler ItemEvents_10_Event.PropertyChange
        {
            add { propertyChange += value; }
            remove { propertyChange -= value; }
        }

        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply
        {
            add { reply += value; }
            remove { reply -= value; }
        }

        event ItemEvents_10_ReplyAllEventHandler ItemEvents_10_Event.ReplyAll
        {
            add { replyAll += value; }
            remove { replyAll -= value; }
        }

        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write
        {
            add { write += value; }
            remove { write -= value; }
        }

        public Attachments Attachments
        {
            get { return attachments; }
        }

        /// <summary>The plain text of the body (for an HTML item, its text without the markup).</summary>
        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                body = value ?? "";
                htmlBody = null;
                Changed("Body");
            }
        }

        OlBodyFormat _MailItem.BodyFormat
        {
            get { return bodyFormat; }
            set { SetBodyFormat(value); }
        }

        /// <summary>
        /// The body format, an OlBodyFormat. Typed object here so that a late-bound caller
        /// (InvokeMember) may set it as a number, as Outlook's IDispatch accepts.
        /// </summary>
        public object BodyFormat
        {
            get { return bodyFormat; }
            set { SetBodyFormat((OlBodyFormat)Convert.ToInt32(value)); }
        }

        public string Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
                Changed("Categories");
            }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olMail; }
        }

        /// <summary>Hex string: 44 digits for a new conversation, 10 more for each reply or forward.</summary>
        public string ConversationIndex
        {
            get { return conversationIndex; }
        }

        /// <summary>The subject without its RE:/FW: prefixes, kept from the first item of a conversation.</summary>
        public string ConversationTopic
        {
            get { return conversationTopic ?? StripPrefixes(subject); }
        }

        /// <summary>Null until the item is first saved.</summary>
        public string EntryID
        {
            get { return entryId; }
        }

        /// <summary>The item's inspector, made (not shown) when it has none.</summary>
        public Inspector GetInspector
        {
            get
            {
                if (inspector == null)
                    inspector = new OutlookInspector(nameSpace.Application, this);
                return inspector;
            }
        }

        public string HTMLBody
        {
            get
            {
                return htmlBody ?? HtmlFromText(body);
            }
            set
            {
                htmlBody = value ?? "";
                body = TextFromHtml(htmlBody);
                bodyFormat = OlBodyFormat.olFormatHTML;
                Changed("HTMLBody");
            }
        }

        public bool OriginatorDeliveryReportRequested
        {
            get
            {
                return originatorDeliveryReportRequested;
            }
            set
            {
                originatorDeliveryReportRequested = value;
                Changed("OriginatorDeliveryReportRequested");
            }
        }

        /// <summary>The folder the item is in (for a new item: the folder it will be saved into).</summary>
        public object Parent
        {
            get { return folder; }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return propertyAccessor; }
        }

        public bool ReadReceiptRequested
        {
            get
            {
                return readReceiptRequested;
            }
            set
            {
                readReceiptRequested = value;
                Changed("ReadReceiptRequested");
            }
        }

        /// <summary>The address entry ID of the account that received the item; null for other items.</summary>
        public string ReceivedByEntryID { get; private set; }

        public DateTime ReceivedTime
        {
            get { return receivedTime; }
        }

        public Recipients Recipients
        {
            get { return recipients; }
        }

        public Recipients ReplyRecipients
        {
            get { return replyRecipients; }
        }

        /// <summary>Where Send puts the item: Sent Items unless set.</summary>
        public MAPIFolder SaveSentMessageFolder
        {
            get
            {
                return saveSentMessageFolder ?? nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            }
            set
            {
                saveSentMessageFolder = (OutlookFolder)value;
                Changed("SaveSentMessageFolder");
            }
        }

        public bool Saved
        {
            get { return saved; }
        }

        public AddressEntry Sender
        {
            get
            {
                return sender;
            }
            set
            {
                sender = ToEntry(value);
                Changed("Sender");
            }
        }

        public string SenderEmailAddress
        {
            get { return sender == null ? "" : sender.Address; }
        }

        public string SenderEmailType
        {
            get { return sender == null ? "" : sender.Type; }
        }

        public string SenderName
        {
            get { return sender == null ? "" : sender.Name; }
        }

        /// <summary>The account to send with; null means the default account.</summary>
        public Account SendUsingAccount
        {
            get
            {
                return sendUsingAccount;
            }
            set
            {
                sendUsingAccount = (OutlookAccount)value;
                Changed("SendUsingAccount");
            }
        }

        public bool Sent
        {
            get { return sent; }
        }

        public DateTime SentOn
        {
            get { return sentOn; }
        }

        public NameSpace Session
        {
            get { return nameSpace; }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value ?? "";
                Changed("Subject");
            }
        }

        /// <summary>The names of the To recipients, "; " between them; setting it replaces them.</summary>
        public string To
        {
            get { return recipients.Names(OlMailRecipientType.olTo); }
            set { recipients.SetNames(OlMailRecipientType.olTo, value); }
        }

        internal bool UnRead { get; set; }

        public UserProperties UserProperties
        {
            get { return userProperties; }
        }

        internal MapiProperties Properties { get; private set; }

        internal OutlookFolder Folder
        {
            get { return folder; }
        }

        internal OutlookNameSpace NameSpace
        {
            get { return nameSpace; }
        }

        internal string ReceivedByName { get; private set; }

        /// <summary>Raises Close (cancellable), saves (raising Write) or discards, and closes the inspector.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            bool cancel = false;
            var handler = close;
            if (handler != null)
                handler(ref cancel);
            if (cancel)
                return;
            if (SaveMode == OlInspectorClose.olSave)
                Save();
            CloseInspector();
        }

        /// <summary>Raises BeforeDelete (cancellable), then moves the item to Deleted Items, or erases it there.</summary>
        public void Delete()
        {
            bool cancel = false;
            var handler = beforeDelete;
            if (handler != null)
                handler(this, ref cancel);
            if (cancel)
                return;
            CloseInspector();
            var deletedItems = nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (folder == deletedItems)
                Erase();
            else
                MoveTo(deletedItems);
        }

        /// <summary>Shows the item in its inspector, which becomes the active window.</summary>
        public void Display([Optional] object Modal)
        {
            ((OutlookInspector)GetInspector).Display();
        }

        /// <summary>A forward with copies of the attachments and no recipients; null when a Forward handler cancels.</summary>
        public MailItem Forward()
        {
            var response = CreateResponse("FW: ");
            foreach (var attachment in attachments.List)
            {
                var properties = new MapiProperties(nameSpace.Store.NamedProperties);
                attachment.Properties.CopyTo(properties);
                response.attachments.AddCopy(attachment.StoredPath, attachment.DisplayName, attachment.Type, properties);
            }
            bool cancel = false;
            var handler = forward;
            if (handler != null)
                handler(response, ref cancel);
            return cancel ? null : response;
        }

        /// <summary>A reply to the sender (or the reply recipients); null when a Reply handler cancels.</summary>
        public MailItem Reply()
        {
            var response = CreateReply(false);
            bool cancel = false;
            var handler = reply;
            if (handler != null)
                handler(response, ref cancel);
            return cancel ? null : response;
        }

        /// <summary>A reply to the sender and the other recipients; null when a ReplyAll handler cancels.</summary>
        public MailItem ReplyAll()
        {
            var response = CreateReply(true);
            bool cancel = false;
            var handler = replyAll;
            if (handler != null)
                handler(response, ref cancel);
            return cancel ? null : response;
        }

        /// <summary>Raises Write (cancellable), then stores the item in its folder.</summary>
        public void Save()
        {
            bool cancel = false;
            var handler = write;
            if (handler != null)
                handler(ref cancel);
            if (cancel)
                return;
            Store();
        }

        /// <summary>
        /// Resolves the recipients (throws if there are none or one does not resolve), raises
        /// Application.ItemSend (cancellable), then marks the item sent from its account and moves it
        /// to SaveSentMessageFolder, closing its inspector.
        /// </summary>
        public void Send()
        {
            if (sent)
                throw new COMException("The item has already been sent.", unchecked((int)0x80040109));
            if (recipients.Count == 0)
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", unchecked((int)0x80004005));
            if (!recipients.ResolveAll())
                throw new COMException("Outlook does not recognize one or more names.", unchecked((int)0x80004005));
            bool cancel = false;
            nameSpace.Application.RaiseItemSend(this, ref cancel);
            if (cancel)
                return;
            var account = sendUsingAccount ?? nameSpace.DefaultAccount;
            if (account != null)
                sender = account.AddressEntry;
            CloseInspector();
            Submit();
        }

        public override string ToString()
        {
            return subject;
        }

        // ---- used by the application, the folders and the Redemption stand-in ----

        /// <summary>Stores the item in its folder without any event (a MAPI save).</summary>
        internal void Store()
        {
            if (entryId == null)
                entryId = EntryIds.New();
            saved = true;
            if (stored)
            {
                folder.Changed(this);
            }
            else
            {
                stored = true;
                folder.Add(this);
            }
        }

        /// <summary>Marks the item sent now and moves it to SaveSentMessageFolder, without ItemSend.</summary>
        internal void Submit()
        {
            sent = true;
            sentOn = DateTime.Now;
            var target = (OutlookFolder)SaveSentMessageFolder;
            if (entryId == null)
                entryId = EntryIds.New();
            saved = true;
            MoveTo(target);
        }

        internal void MarkSent(bool value)
        {
            sent = value;
        }

        internal void SetSentOn(DateTime value)
        {
            sentOn = value;
        }

        internal void SetSender(OutlookAddressEntry entry)
        {
            sender = entry;
        }

        /// <summary>Fills in what an arriving message carries: sender, receiving account, times, headers.</summary>
        internal void Arrive(OutlookAddressEntry from, OutlookAccount receivedBy, string transportHeaders)
        {
            sender = from;
            sent = true;
            sentOn = DateTime.Now;
            receivedTime = sentOn;
            UnRead = true;
            ReceivedByEntryID = receivedBy.AddressEntry.ID;
            ReceivedByName = receivedBy.DisplayName;
            Properties.Set(PR_RECEIVED_BY_EMAIL_ADDRESS, receivedBy.SmtpAddress);
            if (!string.IsNullOrEmpty(transportHeaders))
                Properties.Set(PR_TRANSPORT_MESSAGE_HEADERS, transportHeaders);
            saved = true;
        }

        /// <summary>Moves the item to another folder of the store (stored there if it was not yet).</summary>
        internal void MoveTo(OutlookFolder target)
        {
            if (entryId == null)
                entryId = EntryIds.New();
            if (stored)
                folder.Remove(this);
            folder = target;
            stored = true;
            target.Add(this);
        }

        /// <summary>Removes the item from the store for good, with its attachment files.</summary>
        internal void Erase()
        {
            CloseInspector();
            if (stored)
                folder.Remove(this);
            stored = false;
            attachments.DeleteAll();
        }

        internal void InspectorClosed(OutlookInspector closed)
        {
            if (inspector == closed)
                inspector = null;
        }

        private void CloseInspector()
        {
            if (inspector != null)
                inspector.CloseWindow();
        }

        private OutlookMailItem CreateReply(bool all)
        {
            var response = CreateResponse("RE: ");
            var own = nameSpace.AccountList.Select(a => a.AddressEntry).ToList();
            if (replyRecipients.Count > 0)
            {
                foreach (var recipient in replyRecipients.List)
                {
                    if (recipient.Resolve())
                        response.recipients.Add(recipient.Entry, OlMailRecipientType.olTo);
                }
            }
            else if (sender != null)
            {
                response.recipients.Add(sender, OlMailRecipientType.olTo);
            }
            if (all)
            {
                foreach (var recipient in recipients.List.Where(r => r.Type != (int)OlMailRecipientType.olBCC))
                {
                    if (!recipient.Resolve() || own.Contains(recipient.Entry) || recipient.Entry == sender)
                        continue;
                    var type = recipient.Type == (int)OlMailRecipientType.olCC ? OlMailRecipientType.olCC : OlMailRecipientType.olTo;
                    response.recipients.Add(recipient.Entry, type);
                }
            }
            return response;
        }

        /// <summary>A new item in the same conversation, with the subject prefixed and this item quoted.</summary>
        private OutlookMailItem CreateResponse(string prefix)
        {
            var drafts = nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            var response = new OutlookMailItem(nameSpace, drafts);
            response.subject = subject.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? subject : prefix + subject;
            response.conversationTopic = ConversationTopic;
            response.conversationIndex = conversationIndex + NewConversationIndex().Substring(2, 10);
            response.bodyFormat = bodyFormat;
            var quote = new StringBuilder();
            quote.Append("\r\n\r\n-----Original Message-----\r\n");
            quote.Append("From: ").Append(SenderName).Append("\r\n");
            if (sent)
                quote.Append("Sent: ").Append(sentOn.ToString("F")).Append("\r\n");
            quote.Append("To: ").Append(To).Append("\r\n");
            quote.Append("Subject: ").Append(subject).Append("\r\n\r\n");
            quote.Append(body);
            response.body = quote.ToString();
            if (ReceivedByEntryID != null)
                response.sendUsingAccount = nameSpace.AccountList.FirstOrDefault(a => a.AddressEntry.ID == ReceivedByEntryID);
            return response;
        }

        private void SetBodyFormat(OlBodyFormat value)
        {
            if (bodyFormat == value)
                return;
            bodyFormat = value;
            if (value != OlBodyFormat.olFormatHTML)
                htmlBody = null;
            Changed("BodyFormat");
        }

        private OutlookAddressEntry ToEntry(AddressEntry entry)
        {
            if (entry == null)
                return null;
            var own = entry as OutlookAddressEntry;
            if (own != null)
                return own;
            var resolved = nameSpace.Resolve(entry.Address);
            if (resolved == null)
                throw new COMException("Outlook does not recognize " + entry.Address + ".", unchecked((int)0x80004005));
            return resolved;
        }

        private void Changed(string property)
        {
            saved = false;
            var handler = propertyChange;
            if (handler != null)
                handler(property);
        }

        private void RecipientsChanged(int type)
        {
            if (type == (int)OlMailRecipientType.olCC)
                Changed("CC");
            else if (type == (int)OlMailRecipientType.olBCC)
                Changed("BCC");
            else
                Changed("To");
        }

        private void CustomPropertyChanged(string name)
        {
            saved = false;
            var handler = customPropertyChange;
            if (handler != null)
                handler(name);
        }

        /// <summary>01, five bytes of the time, sixteen of a new GUID, as hex (as Outlook builds one).</summary>
        private static string NewConversationIndex()
        {
            var bytes = new byte[22];
            bytes[0] = 1;
            long time = DateTime.UtcNow.ToFileTimeUtc();
            for (int i = 0; i < 5; i++)
                bytes[1 + i] = (byte)(time >> (56 - 8 * i));
            Array.Copy(Guid.NewGuid().ToByteArray(), 0, bytes, 6, 16);
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        private static string StripPrefixes(string text)
        {
            return Regex.Replace(text ?? "", "^(\\s*(RE|FW|FWD)\\s*:\\s*)+", "", RegexOptions.IgnoreCase);
        }

        private static string HtmlFromText(string text)
        {
            string encoded = WebUtility.HtmlEncode(text ?? "").Replace("\r\n", "\n").Replace("\n", "<br>\r\n");
            return "<html><body>" + encoded + "</body></html>";
        }

        private static string TextFromHtml(string html)
        {
            string text = Regex.Replace(html, "<(head|style|script)[^>]*>.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, "<br\\s*/?>|</p>|</div>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
