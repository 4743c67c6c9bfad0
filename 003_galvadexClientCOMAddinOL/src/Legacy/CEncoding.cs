using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NLog;

namespace galvadex.Client.COMAddin.OL.Legacy
{
    /// <summary>
    /// The legacy key/value record: an ordered list of named values, each a text or a child
    /// record. Keys are matched ignoring case and carry their type as a prefix by convention
    /// ("str-", "int-", "bool-", "dt-", "enc-" for a child). The text form (Encode) is an XML
    /// document with a &lt;data&gt; root and one element per key, child records nested.
    /// </summary>
    public class CEncoding
    {
        private const string RootName = "data";
        private const string DateFormat = "yyyy.MM.dd - HH:mm:ss:fff";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        // Values are strings or child CEncodings, in the order they were first set.
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public CEncoding()
        {
        }

        /// <summary>
        /// Reads the text form. Null or empty text gives an empty record; text that is not a
        /// record is logged and also gives an empty record, so every lookup misses.
        /// </summary>
        public CEncoding(string sData)
        {
            if (string.IsNullOrWhiteSpace(sData))
                return;
            try
            {
                Load(XElement.Parse(sData.Trim()));
            }
            catch (XmlException ex)
            {
                logger.Info(ex, "CEncoding :: The data is not an encoding; starting empty.");
                entries.Clear();
            }
        }

        /// <summary>The number of values, children included.</summary>
        public int length
        {
            get { return entries.Count; }
        }

        /// <summary>The value at the 0-based position as a child record, or null when it is not one.</summary>
        public CEncoding GetChild(int index)
        {
            if (index < 0 || index >= entries.Count)
                return null;
            return AsChild(entries[index].Value);
        }

        /// <summary>The named value as a child record, or null when it is missing or not one.</summary>
        public CEncoding GetValueAsChild(string sKey)
        {
            return AsChild(Find(sKey));
        }

        public bool Exists(string sKey)
        {
            return IndexOf(sKey) >= 0;
        }

        /// <summary>The named text; empty when missing. A child record gives its text form.</summary>
        public string GetValue(string sKey)
        {
            var value = Find(sKey);
            var child = value as CEncoding;
            if (child != null)
                return child.Encode();
            return (string)value ?? string.Empty;
        }

        /// <summary>True for "true", "1", "y", "yes" or "on" (any case); false otherwise, missing included.</summary>
        public bool GetValueAsBool(string sKey)
        {
            var value = GetValue(sKey).Trim().ToLowerInvariant();
            return value == "true" || value == "1" || value == "y" || value == "yes" || value == "on";
        }

        /// <summary>The named number; -1 when it is missing or not a number.</summary>
        public int GetValueAsInt(string sKey)
        {
            int value;
            return int.TryParse(GetValue(sKey).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
        }

        /// <summary>The named number (a size, a count); 0 when it is missing or not a number.</summary>
        public long GetValueAsLong(string sKey)
        {
            long value;
            return long.TryParse(GetValue(sKey).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>The named number; NaN when it is missing or not a number.</summary>
        public double GetValueAsDouble(string sKey)
        {
            double value;
            return double.TryParse(GetValue(sKey).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
        }

        /// <summary>
        /// Sets the named value, keeping its place when it exists. A CEncoding becomes a child;
        /// booleans, numbers and dates are written in invariant form; null removes the value.
        /// </summary>
        public void SetValue(string sKey, object value)
        {
            if (string.IsNullOrEmpty(sKey))
                throw new ArgumentException("An encoding key cannot be empty.", nameof(sKey));

            var index = IndexOf(sKey);
            if (value == null)
            {
                if (index >= 0)
                    entries.RemoveAt(index);
                return;
            }

            var entry = new KeyValuePair<string, object>(index >= 0 ? entries[index].Key : sKey, ToStoredValue(value));
            if (index >= 0)
                entries[index] = entry;
            else
                entries.Add(entry);
        }

        /// <summary>The text form: an XML document whose &lt;data&gt; root holds one element per value.</summary>
        public string Encode()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + ToElement(RootName).ToString(SaveOptions.DisableFormatting);
        }

        public override string ToString()
        {
            return Encode();
        }

        /// <summary>The keys, in order.</summary>
        internal IEnumerable<string> keys
        {
            get { return entries.Select(e => e.Key).ToList(); }
        }

        /// <summary>The stored value as is: a string, a child CEncoding, or null when missing.</summary>
        internal object GetRawValue(string sKey)
        {
            return Find(sKey);
        }

        private void Load(XElement root)
        {
            foreach (var element in root.Elements())
            {
                object value;
                if (element.HasElements)
                {
                    var child = new CEncoding();
                    child.Load(element);
                    value = child;
                }
                else
                {
                    value = element.Value;
                }
                SetValue(XmlConvert.DecodeName(element.Name.LocalName), value);
            }
        }

        private XElement ToElement(string name)
        {
            return new XElement(name, entries.Select(e =>
            {
                var child = e.Value as CEncoding;
                return child != null
                    ? child.ToElement(XmlConvert.EncodeLocalName(e.Key))
                    : new XElement(XmlConvert.EncodeLocalName(e.Key), (string)e.Value);
            }));
        }

        private static object ToStoredValue(object value)
        {
            if (value is CEncoding || value is string)
                return value;
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            var formattable = value as IFormattable;
            if (formattable != null)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        /// <summary>A child record as is; a text holding a record's text form is read as one.</summary>
        private static CEncoding AsChild(object value)
        {
            var child = value as CEncoding;
            if (child != null)
                return child;
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("<", StringComparison.Ordinal))
                return null;
            var parsed = new CEncoding(text);
            return parsed.length > 0 ? parsed : null;
        }

        private object Find(string sKey)
        {
            var index = IndexOf(sKey);
            return index >= 0 ? entries[index].Value : null;
        }

        private int IndexOf(string sKey)
        {
            if (string.IsNullOrEmpty(sKey))
                return -1;
            return entries.FindIndex(e => string.Equals(e.Key, sKey, StringComparison.OrdinalIgnoreCase));
        }
    }
}
