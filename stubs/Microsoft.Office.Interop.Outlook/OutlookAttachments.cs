// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): an item's attachments
// (Attachments, Attachment), each a copy of the attached file kept in the store's attachment folder,
// and its user properties (UserProperties, UserProperty), kept as named properties in the
// PS_PUBLIC_STRINGS set of the item's MAPI properties, as Outlook keeps them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>One attachment: a file copied into the store when it was attached.</summary>
    public class OutlookAttachment : Attachment
    {
        private readonly OutlookAttachments owner;

        internal OutlookAttachment(OutlookAttachments owner, string storedPath, string displayName, OlAttachmentType type, MapiProperties properties)
        {
            this.owner = owner;
            StoredPath = storedPath;
            DisplayName = displayName;
            Type = type;
            Properties = properties;
            PropertyAccessor = new OutlookPropertyAccessor(properties, null);
        }

        public string DisplayName { get; private set; }

        public string FileName
        {
            get { return System.IO.Path.GetFileName(StoredPath); }
        }

        public int Index
        {
            get { return owner.List.IndexOf(this) + 1; }
        }

        /// <summary>The MAPI properties of the attachment (PR_ATTACH_CONTENT_ID and the like).</summary>
        public PropertyAccessor PropertyAccessor { get; private set; }

        public OlAttachmentType Type { get; private set; }

        /// <summary>Where the store keeps the file.</summary>
        public string StoredPath { get; private set; }

        internal MapiProperties Properties { get; private set; }

        public void Delete()
        {
            owner.Remove(this);
        }

        public void SaveAsFile(string Path)
        {
            File.Copy(StoredPath, Path, true);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>The attachments of an item, 1-based.</summary>
    public class OutlookAttachments : Attachments
    {
        private readonly OutlookStore store;
        private readonly Action changed;

        internal readonly List<OutlookAttachment> List = new List<OutlookAttachment>();

        internal OutlookAttachments(OutlookStore store, Action changed)
        {
            this.store = store;
            this.changed = changed;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public Attachment this[object Index]
        {
            get
            {
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > List.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return List[position - 1];
            }
        }

        /// <summary>
        /// Attaches a copy of the file at Source. Type defaults to olByValue and DisplayName to the
        /// file's name; Position (a place in the body) is not kept.
        /// </summary>
        public Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            string path = Source as string;
            if (path == null || !File.Exists(path))
                throw new COMException("Cannot find this file. Verify the path and file name are correct.", unchecked((int)0x80070002));
            var type = IsGiven(Type) ? (OlAttachmentType)Convert.ToInt32(Type) : OlAttachmentType.olByValue;
            string name = IsGiven(DisplayName) && DisplayName.ToString().Length > 0 ? DisplayName.ToString() : System.IO.Path.GetFileName(path);
            return AddCopy(path, name, type, new MapiProperties(store.NamedProperties));
        }

        public void Remove(int Index)
        {
            if (Index < 1 || Index > List.Count)
                throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
            Remove(List[Index - 1]);
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return List.Cast<Attachment>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal OutlookAttachment AddCopy(string path, string displayName, OlAttachmentType type, MapiProperties properties)
        {
            string folder = System.IO.Path.Combine(store.AttachmentDirectory, EntryIds.New());
            Directory.CreateDirectory(folder);
            string stored = System.IO.Path.Combine(folder, System.IO.Path.GetFileName(path));
            File.Copy(path, stored);
            var attachment = new OutlookAttachment(this, stored, displayName, type, properties);
            List.Add(attachment);
            changed();
            return attachment;
        }

        internal void Remove(OutlookAttachment attachment)
        {
            if (!List.Remove(attachment))
                return;
            DeleteFile(attachment);
            changed();
        }

        internal void DeleteAll()
        {
            foreach (var attachment in List)
                DeleteFile(attachment);
            List.Clear();
        }

        private static void DeleteFile(OutlookAttachment attachment)
        {
            try
            {
                File.Delete(attachment.StoredPath);
                Directory.Delete(System.IO.Path.GetDirectoryName(attachment.StoredPath));
            }
            catch (IOException)
            {
                // The file stays behind in the temporary folder; the attachment is gone all the same.
            }
        }

        private static bool IsGiven(object argument)
        {
            return argument != null && argument != System.Type.Missing && !(argument is Missing);
        }
    }

    /// <summary>A user property of an item; its value lives in the item's MAPI properties.</summary>
    public class OutlookUserProperty : UserProperty
    {
        private readonly OutlookUserProperties owner;

        internal OutlookUserProperty(OutlookUserProperties owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return owner.Properties.Get(owner.SchemaName(Name)); }
            set { owner.SetValue(Name, value); }
        }

        public void Delete()
        {
            owner.Delete(this);
        }
    }

    /// <summary>
    /// The user properties of an item, 1-based; by name the indexer returns null for a property the
    /// item does not have.
    /// </summary>
    public class OutlookUserProperties : UserProperties
    {
        private const string PublicStrings = "{00020329-0000-0000-C000-000000000046}";

        private readonly List<OutlookUserProperty> list = new List<OutlookUserProperty>();
        private readonly Action<string> changed;

        internal OutlookUserProperties(MapiProperties properties, Action<string> changed)
        {
            Properties = properties;
            this.changed = changed;
        }

        public UserProperty this[object Index]
        {
            get
            {
                string name = Index as string;
                if (name != null)
                    return list.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > list.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return list[position - 1];
            }
        }

        internal MapiProperties Properties { get; private set; }

        /// <summary>Adds a property (a text property starts as ""); an existing one is returned as it is.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat)
        {
            var existing = this[Name];
            if (existing != null)
                return existing;
            var property = new OutlookUserProperty(this, Name);
            list.Add(property);
            SetValue(Name, "");
            return property;
        }

        internal string SchemaName(string name)
        {
            return MapiProperties.StringSchema + PublicStrings + "/" + name;
        }

        internal void SetValue(string name, object value)
        {
            Properties.Set(SchemaName(name), value ?? "");
            changed(name);
        }

        internal void Delete(OutlookUserProperty property)
        {
            if (list.Remove(property))
            {
                Properties.Set(SchemaName(property.Name), null);
                changed(property.Name);
            }
        }
    }
}
