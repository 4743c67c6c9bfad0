// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the Application of the
// in-memory Outlook, which a host program creates. It owns the session (one store with the default
// folders), the explorers and inspectors, and the COM add-in list; it raises ItemSend when an item
// is sent and Quit when the host quits. Everything runs on the caller's thread, synchronously.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public class OutlookApplication : Application
    {
        private readonly OutlookNameSpace nameSpace;
        private readonly OutlookExplorers explorers = new OutlookExplorers();
        private readonly OutlookInspectors inspectors = new OutlookInspectors();
        private readonly OfficeCOMAddIns comAddIns = new OfficeCOMAddIns();
        private object activeWindow;
        private ApplicationEvents_11_QuitEventHandler quit;

        /// <summary>An Outlook with one profile and one store (shown as "\\storeName") and no account yet.</summary>
        public OutlookApplication(string profileName = "Outlook", string storeName = "Mailbox", string version = "16.0.0.0")
        {
            Version = version;
            ProductCode = "{90160000-000F-0000-1000-0000000FF1CE}";
            nameSpace = new OutlookNameSpace(this, profileName, storeName);
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { quit += value; }
            remove { quit -= value; }
        }

        /// <summary>The registered COM add-ins; the host registers none, so the list is empty.</summary>
        public OfficeCOMAddIns COMAddIns
        {
            get { return comAddIns; }
        }

        COMAddIns _Application.COMAddIns
        {
            get { return comAddIns; }
        }

        public Explorers Explorers
        {
            get { return explorers; }
        }

        public Inspectors Inspectors
        {
            get { return inspectors; }
        }

        public string ProductCode { get; private set; }

        public NameSpace Session
        {
            get { return nameSpace; }
        }

        public string Version { get; private set; }

        /// <summary>The most recently activated explorer that is still open, or null.</summary>
        public Explorer ActiveExplorer()
        {
            if (activeWindow is OutlookExplorer)
                return (OutlookExplorer)activeWindow;
            return explorers.List.LastOrDefault();
        }

        /// <summary>The most recently activated inspector that is still open, or null.</summary>
        public Inspector ActiveInspector()
        {
            if (activeWindow is OutlookInspector)
                return (OutlookInspector)activeWindow;
            return inspectors.List.LastOrDefault();
        }

        /// <summary>The explorer or inspector activated last, or null when none is open or none was activated.</summary>
        public object ActiveWindow()
        {
            return activeWindow;
        }

        /// <summary>A new, unsaved mail item (its folder is Drafts).</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
                throw new ArgumentException("Only mail items can be created.", "ItemType");
            return new OutlookMailItem(nameSpace, nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only the MAPI namespace exists.", "Type");
            return nameSpace;
        }

        // ---- for the host ----

        /// <summary>Adds a mail account (see OutlookNameSpace.AddAccount).</summary>
        public OutlookAccount AddAccount(string smtpAddress, string displayName = null, bool exchange = false)
        {
            return nameSpace.AddAccount(smtpAddress, displayName, exchange);
        }

        /// <summary>Opens a main window on the folder (the Inbox if none); Activate it to make it active.</summary>
        public OutlookExplorer OpenExplorer(MAPIFolder folder = null)
        {
            var shown = (OutlookFolder)folder ?? nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var explorer = new OutlookExplorer(this, shown);
            explorers.List.Add(explorer);
            return explorer;
        }

        /// <summary>Opens the item in its inspector (NewInspector, then Activate) and returns the inspector.</summary>
        public OutlookInspector OpenInspector(MailItem item)
        {
            item.Display();
            return (OutlookInspector)item.GetInspector;
        }

        /// <summary>
        /// A message arrives in the Inbox: from "Name &lt;address&gt;" or an address, to the account.
        /// The X- lines of transportHeaders become named properties of the internet-headers set (as
        /// Outlook promotes them), and the whole block PR_TRANSPORT_MESSAGE_HEADERS.
        /// </summary>
        public OutlookMailItem ReceiveMail(string from, OutlookAccount to, string subject, string htmlBody,
            string transportHeaders = null, params string[] attachmentPaths)
        {
            var sender = nameSpace.Resolve(from);
            if (sender == null)
                throw new ArgumentException("The sender needs an SMTP address.", "from");
            var inbox = nameSpace.Store.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var item = new OutlookMailItem(nameSpace, inbox);
            item.Subject = subject;
            item.HTMLBody = htmlBody ?? "";
            ((OutlookRecipients)item.Recipients).Add(to.AddressEntry, OlMailRecipientType.olTo);
            foreach (var path in attachmentPaths)
                item.Attachments.Add(path);
            foreach (var header in ParseHeaders(transportHeaders))
            {
                if (header.Key.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                    item.PropertyAccessor.SetProperty(MapiProperties.StringSchema + "{00020386-0000-0000-C000-000000000046}/" + header.Key.ToLowerInvariant(), header.Value);
            }
            item.Arrive(sender, to, transportHeaders);
            item.MoveTo(inbox);
            return item;
        }

        /// <summary>Outlook quits: Quit fires.</summary>
        public void Quit()
        {
            var handler = quit;
            if (handler != null)
                handler();
        }

        // ---- for the windows and items ----

        internal void RaiseItemSend(OutlookMailItem item, ref bool cancel)
        {
            var handler = ItemSend;
            if (handler != null)
                handler(item, ref cancel);
        }

        /// <summary>An item left its folder: explorers that had it selected lose it from their selection.</summary>
        internal void ItemLeft(OutlookMailItem item)
        {
            foreach (var explorer in explorers.List.ToList())
                explorer.Deselect(item);
        }

        internal void SetActiveWindow(object window)
        {
            activeWindow = window;
        }

        internal void InspectorOpened(OutlookInspector inspector)
        {
            inspectors.Add(inspector);
        }

        internal void InspectorClosed(OutlookInspector inspector)
        {
            inspectors.List.Remove(inspector);
            if (activeWindow == inspector)
                activeWindow = explorers.List.LastOrDefault();
        }

        private static IEnumerable<KeyValuePair<string, string>> ParseHeaders(string headers)
        {
            string name = null;
            string value = null;
            foreach (var line in (headers ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t') && name != null)
                {
                    value += " " + line.Trim();
                    continue;
                }
                if (name != null)
                    yield return new KeyValuePair<string, string>(name, value);
                name = null;
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    name = line.Substring(0, colon).Trim();
                    value = line.Substring(colon + 1).Trim();
                }
            }
            if (name != null)
                yield return new KeyValuePair<string, string>(name, value);
        }
    }
}
