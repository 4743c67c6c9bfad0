// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the MAPI properties of
// an item (its PropertyAccessor), kept in memory. The Redemption stand-in reads and writes the same
// store, so one mapping serves both libraries:
//   "http://schemas.microsoft.com/mapi/proptag/0xIIIITTTT" and the tag 0xIIIITTTT are the same
//     property, whatever the type part TTTT (PT_STRING8 and PT_UNICODE name one property);
//   "http://schemas.microsoft.com/mapi/string/{GUID}/name" is a named property, and a tag whose id
//     (IIII >= 0x8000) came from GetIDsFromNames(GUID, name) names the same property;
//   any other string is a property name of its own.
// Names are matched ignoring case. Storing null removes the property.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The named-property ids of a store: GetIDsFromNames hands out one id from 0x8000 up for each
    /// property set and name, the name matched ignoring case.
    /// </summary>
    internal sealed class NamedPropertyMap
    {
        private readonly Dictionary<string, int> idsByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, string> namesById = new Dictionary<int, string>();

        /// <summary>The id (0x8000 and up) of the named property, given out on first request.</summary>
        public int GetId(string propertySet, string name)
        {
            string key = NamedKey(propertySet, name);
            int id;
            if (!idsByName.TryGetValue(key, out id))
            {
                id = 0x8000 + idsByName.Count;
                if (id > 0xFFFE)
                    throw new COMException("No more named property ids in this store.", unchecked((int)0x8004010E));
                idsByName.Add(key, id);
                namesById.Add(id, key);
            }
            return id;
        }

        /// <summary>"{GUID}/name" of a named property id, or null for an id never given out.</summary>
        public string GetName(int id)
        {
            string key;
            return namesById.TryGetValue(id, out key) ? key : null;
        }

        public static string NamedKey(string propertySet, string name)
        {
            return NormalizeGuid(propertySet) + "/" + name;
        }

        private static string NormalizeGuid(string propertySet)
        {
            Guid guid;
            if (Guid.TryParse(propertySet, out guid))
                return guid.ToString("B").ToUpperInvariant();
            return propertySet;
        }
    }

    /// <summary>The MAPI properties of one item, attachment or address entry.</summary>
    internal sealed class MapiProperties
    {
        public const string ProptagSchema = "http://schemas.microsoft.com/mapi/proptag/0x";
        public const string StringSchema = "http://schemas.microsoft.com/mapi/string/";

        private readonly NamedPropertyMap names;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public MapiProperties(NamedPropertyMap names)
        {
            this.names = names;
        }

        public NamedPropertyMap Names
        {
            get { return names; }
        }

        public bool TryGet(object key, out object value)
        {
            return values.TryGetValue(Canonical(key), out value);
        }

        /// <summary>The value, or null when the property is not set.</summary>
        public object Get(object key)
        {
            object value;
            return TryGet(key, out value) ? value : null;
        }

        public void Set(object key, object value)
        {
            string canonical = Canonical(key);
            if (value == null)
                values.Remove(canonical);
            else
                values[canonical] = value;
        }

        /// <summary>Copies every property into another store (for a reply's or forward's attachments).</summary>
        public void CopyTo(MapiProperties other)
        {
            foreach (var pair in values)
                other.values[pair.Key] = pair.Value;
        }

        private string Canonical(object key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            string text = key as string;
            if (text == null)
                return CanonicalTag(unchecked((int)Convert.ToInt64(key, CultureInfo.InvariantCulture)));
            if (text.StartsWith(ProptagSchema, StringComparison.OrdinalIgnoreCase))
            {
                uint tag;
                if (!uint.TryParse(text.Substring(ProptagSchema.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tag))
                    throw new ArgumentException("Not a property tag: " + text);
                return CanonicalTag(unchecked((int)tag));
            }
            if (text.StartsWith(StringSchema, StringComparison.OrdinalIgnoreCase))
            {
                string rest = text.Substring(StringSchema.Length);
                int slash = rest.IndexOf('/');
                if (slash < 0)
                    throw new ArgumentException("Not a named property: " + text);
                return "string:" + NamedPropertyMap.NamedKey(rest.Substring(0, slash), rest.Substring(slash + 1));
            }
            return text;
        }

        private string CanonicalTag(int tag)
        {
            int id = (tag >> 16) & 0xFFFF;
            if (id >= 0x8000)
            {
                string name = names.GetName(id);
                return name != null ? "string:" + name : "named:" + id.ToString("X4");
            }
            return "tag:" + id.ToString("X4");
        }
    }

    /// <summary>PropertyAccessor over a MapiProperties store.</summary>
    public class OutlookPropertyAccessor : PropertyAccessor
    {
        private readonly MapiProperties properties;
        private readonly Action changed;

        internal OutlookPropertyAccessor(MapiProperties properties, Action changed)
        {
            this.properties = properties;
            this.changed = changed;
        }

        /// <summary>The value; throws, as Outlook does, when the property is not set.</summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!properties.TryGet(SchemaName, out value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            properties.Set(SchemaName, Value);
            if (changed != null)
                changed();
        }
    }
}
