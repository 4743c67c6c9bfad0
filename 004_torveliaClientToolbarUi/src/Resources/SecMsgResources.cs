using System;
using System.Globalization;
using System.Resources;

namespace torvelia.Client.ToolbarUi.Resources
{
    /// <summary>
    /// The texts of the add-in and its panes, by the keys of SecMsgResourceKey and
    /// SecMsgAddinResourceKey, in the current UI culture. Keys match ignoring case. A key that
    /// starts with "*" asks for the rich form of a text, which falls back to the plain one. A key
    /// that has no text gives the key itself.
    /// </summary>
    public class SecMsgResources
    {
        private static readonly Lazy<SecMsgResources> instance = new Lazy<SecMsgResources>(() => new SecMsgResources());
        private readonly ResourceManager manager;

        private SecMsgResources()
        {
            manager = new ResourceManager("torvelia.Client.ToolbarUi.Resources.SecMsgResources", typeof(SecMsgResources).Assembly) { IgnoreCase = true };
        }

        public static SecMsgResources Instance => instance.Value;

        /// <summary>The culture the texts are read in.</summary>
        public static CultureInfo Culture => CultureInfo.CurrentUICulture;

        public string this[string key] => GetString(key);

        public string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            string text = null;
            if (key.StartsWith("*", StringComparison.Ordinal))
            {
                text = Lookup(key);
                key = key.Substring(1);
            }
            return text ?? Lookup(key) ?? key;
        }

        /// <summary>The arguments fill the key, not the text: GetString("a.{0}.title", "read").</summary>
        public string GetString(string keyFormat, params object[] args)
        {
            return GetString(args == null || args.Length == 0 ? keyFormat : string.Format(keyFormat, args));
        }

        private string Lookup(string key)
        {
            try
            {
                return manager.GetString(key, Culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
