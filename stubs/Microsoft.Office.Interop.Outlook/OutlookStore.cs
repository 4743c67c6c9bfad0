// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the in-memory message
// store, its folders (MAPIFolder) and their item collections (Items, with Restrict), and the
// EntryIDs that find them again. One store per session, with Outlook's default folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class EntryIds
    {
        /// <summary>A new unique EntryID: 32 upper-case hex digits.</summary>
        public static string New()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public static COMException NotFound(string what)
        {
            return new COMException("The attempted operation failed. An object could not be found (" + what + ").", unchecked((int)0x8004010F));
        }
    }

    /// <summary>
    /// The message store: a hidden root folder (FolderPath ""), under it the top of the mailbox
    /// ("\\DisplayName", what Outlook shows) holding the default folders. Attachments of its items are
    /// files in AttachmentDirectory.
    /// </summary>
    public class OutlookStore : Store
    {
        private readonly Dictionary<OlDefaultFolders, OutlookFolder> defaultFolders = new Dictionary<OlDefaultFolders, OutlookFolder>();

        internal OutlookStore(OutlookNameSpace nameSpace, string displayName)
        {
            NameSpace = nameSpace;
            DisplayName = displayName;
            StoreID = EntryIds.New();
            NamedProperties = new NamedPropertyMap();
            AttachmentDirectory = Path.Combine(Path.GetTempPath(), "OutlookStandIn", StoreID);
            RootFolder = new OutlookFolder(this, null, "");
            TopFolder = new OutlookFolder(this, RootFolder, displayName);
            AddDefaultFolder(OlDefaultFolders.olFolderInbox, "Inbox");
            AddDefaultFolder(OlDefaultFolders.olFolderDrafts, "Drafts");
            AddDefaultFolder(OlDefaultFolders.olFolderSentMail, "Sent Items");
            AddDefaultFolder(OlDefaultFolders.olFolderOutbox, "Outbox");
            AddDefaultFolder(OlDefaultFolders.olFolderDeletedItems, "Deleted Items");
            AddDefaultFolder(OlDefaultFolders.olFolderJunk, "Junk Email");
        }

        public string DisplayName { get; private set; }

        public string StoreID { get; private set; }

        /// <summary>Where the files of the items' attachments are kept.</summary>
        public string AttachmentDirectory { get; private set; }

        /// <summary>The folder above the mailbox's top; Outlook does not show it, Redemption does.</summary>
        public OutlookFolder RootFolder { get; private set; }

        /// <summary>The top of the mailbox, parent of the default folders.</summary>
        public OutlookFolder TopFolder { get; private set; }

        internal OutlookNameSpace NameSpace { get; private set; }

        internal NamedPropertyMap NamedProperties { get; private set; }

        MAPIFolder Store.GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return GetDefaultFolder(FolderType);
        }

        public OutlookFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            OutlookFolder folder;
            if (!defaultFolders.TryGetValue(folderType, out folder))
                throw new COMException("The store has no default folder " + folderType + ".", unchecked((int)0x8004010F));
            return folder;
        }

        /// <summary>Every folder below the root, depth first.</summary>
        internal IEnumerable<OutlookFolder> AllFolders()
        {
            var pending = new Stack<OutlookFolder>();
            pending.Push(RootFolder);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                yield return folder;
                foreach (var child in folder.Folders)
                    pending.Push(child);
            }
        }

        /// <summary>A new, unsaved mail item that will be saved into the folder.</summary>
        internal OutlookMailItem NewItem(OutlookFolder folder)
        {
            return new OutlookMailItem(NameSpace, folder);
        }

        internal OutlookFolder FindFolderByID(string entryId)
        {
            return AllFolders().FirstOrDefault(f => string.Equals(f.EntryID, entryId, StringComparison.OrdinalIgnoreCase));
        }

        internal OutlookFolder FindFolderByPath(string path)
        {
            return AllFolders().FirstOrDefault(f => string.Equals(f.FolderPath, path, StringComparison.OrdinalIgnoreCase));
        }

        internal OutlookMailItem FindItemByID(string entryId)
        {
            foreach (var folder in AllFolders())
            {
                foreach (var item in folder.Contents)
                {
                    if (string.Equals(item.EntryID, entryId, StringComparison.OrdinalIgnoreCase))
                        return item;
                }
            }
            return null;
        }

        private void AddDefaultFolder(OlDefaultFolders folderType, string name)
        {
            defaultFolders.Add(folderType, new OutlookFolder(this, TopFolder, name));
        }
    }

    /// <summary>A folder of the store. Parent is the parent folder, or the NameSpace for the top.</summary>
    public class OutlookFolder : MAPIFolder
    {
        private readonly OutlookItems items;

        internal OutlookFolder(OutlookStore store, OutlookFolder parentFolder, string name)
        {
            Store = store;
            ParentFolder = parentFolder;
            Name = name;
            EntryID = EntryIds.New();
            Folders = new List<OutlookFolder>();
            Contents = new List<OutlookMailItem>();
            items = new OutlookItems(this, Contents);
            if (parentFolder != null)
                parentFolder.Folders.Add(this);
        }

        public string EntryID { get; private set; }

        /// <summary>"\\Mailbox\Inbox"; "" for the hidden root.</summary>
        public string FolderPath
        {
            get
            {
                if (ParentFolder == null)
                    return "";
                return ParentFolder.FolderPath.Length == 0 ? "\\\\" + Name : ParentFolder.FolderPath + "\\" + Name;
            }
        }

        /// <summary>The folder's one live item collection (its events fire as items come and go).</summary>
        public Items Items
        {
            get { return items; }
        }

        public string Name { get; private set; }

        public object Parent
        {
            get
            {
                if (ParentFolder == null || ParentFolder.ParentFolder == null)
                    return Store.NameSpace;
                return ParentFolder;
            }
        }

        public string StoreID
        {
            get { return Store.StoreID; }
        }

        public OutlookStore Store { get; private set; }

        Store MAPIFolder.Store
        {
            get { return Store; }
        }

        internal OutlookFolder ParentFolder { get; private set; }

        internal List<OutlookFolder> Folders { get; private set; }

        internal List<OutlookMailItem> Contents { get; private set; }

        internal void Add(OutlookMailItem item)
        {
            Contents.Add(item);
            items.RaiseItemAdd(item);
        }

        internal void Remove(OutlookMailItem item)
        {
            if (!Contents.Remove(item))
                return;
            items.RaiseItemRemove();
            Store.NameSpace.Application.ItemLeft(item);
        }

        internal void Changed(OutlookMailItem item)
        {
            items.RaiseItemChange(item);
        }

        public override string ToString()
        {
            return FolderPath;
        }
    }

    /// <summary>
    /// The items of a folder, 1-based. A folder's own collection is live and raises ItemAdd,
    /// ItemChange and ItemRemove; Restrict returns a fixed list of the matching items.
    /// </summary>
    public class OutlookItems : Items
    {
        private static readonly Regex FilterPattern = new Regex(
            "^\\s*\\[(?<property>[A-Za-z]+)\\]\\s*=\\s*(?:\"(?<dq>(?:[^\"]|\"\")*)\"|'(?<sq>(?:[^']|'')*)')\\s*$");

        private readonly OutlookFolder folder;
        private readonly List<OutlookMailItem> list;

        internal OutlookItems(OutlookFolder folder, List<OutlookMailItem> list)
        {
            this.folder = folder;
            this.list = list;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public int Count
        {
            get { return list.Count; }
        }

        public object this[object Index]
        {
            get { return list[Position(Index) - 1]; }
        }

        /// <summary>Deletes the item at the 1-based position from its folder for good.</summary>
        public void Remove(int Index)
        {
            var item = list[Position(Index) - 1];
            item.Erase();
            if (list != folder.Contents)
                list.Remove(item);
        }

        /// <summary>
        /// The items whose property equals the value, ignoring case. Filters have the form
        /// [Subject] = 'text' or [ConversationTopic] = "text", a quote inside doubled.
        /// </summary>
        public Items Restrict(string Filter)
        {
            var match = FilterPattern.Match(Filter ?? "");
            if (!match.Success)
                throw new COMException("Cannot parse condition. Error at \"" + Filter + "\".", unchecked((int)0x80020009));
            string property = match.Groups["property"].Value;
            var doubleQuoted = match.Groups["dq"];
            string value = doubleQuoted.Success
                ? doubleQuoted.Value.Replace("\"\"", "\"")
                : match.Groups["sq"].Value.Replace("''", "'");
            Func<OutlookMailItem, string> read;
            if (string.Equals(property, "Subject", StringComparison.OrdinalIgnoreCase))
                read = i => i.Subject;
            else if (string.Equals(property, "ConversationTopic", StringComparison.OrdinalIgnoreCase))
                read = i => i.ConversationTopic;
            else
                throw new COMException("The property \"" + property + "\" is unknown.", unchecked((int)0x80020009));
            var found = list.Where(i => string.Equals(read(i) ?? "", value, StringComparison.OrdinalIgnoreCase)).ToList();
            return new OutlookItems(folder, found);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal void RaiseItemAdd(OutlookMailItem item)
        {
            var handler = ItemAdd;
            if (handler != null)
                handler(item);
        }

        internal void RaiseItemChange(OutlookMailItem item)
        {
            var handler = ItemChange;
            if (handler != null)
                handler(item);
        }

        internal void RaiseItemRemove()
        {
            var handler = ItemRemove;
            if (handler != null)
                handler();
        }

        private int Position(object index)
        {
            int position = Convert.ToInt32(index);
            if (position < 1 || position > list.Count)
                throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
            return position;
        }
    }
}
