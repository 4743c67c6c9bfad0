using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace galvadex.Client.COMAddin.OL.Legacy.Utils
{
    /// <summary>
    /// The add-in's settings in the current user's registry, all under one product key
    /// (registryHome). Values are strings; a sub key holds a list of named values. Reading a
    /// missing value gives an empty string.
    /// </summary>
    public static class CRegistry
    {
        /// <summary>The product key under HKEY_CURRENT_USER.</summary>
        public static string registryHome
        {
            get { return @"Software\PelleMex\Toolbar"; }
        }

        /// <summary>Whether the product key exists.</summary>
        public static bool ExistsCUKey()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(registryHome))
                return key != null;
        }

        /// <summary>Whether the sub key exists under the product key.</summary>
        public static bool ExistsCUKey(string sSubKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath(sSubKey)))
                return key != null;
        }

        /// <summary>Creates the product key if it does not exist.</summary>
        public static void CreateCUKey()
        {
            using (Registry.CurrentUser.CreateSubKey(registryHome))
            {
            }
        }

        public static string GetCUValue(string sName)
        {
            return GetCUValue(null, sName);
        }

        /// <summary>The value under the sub key (the product key itself when null); empty when missing.</summary>
        public static string GetCUValue(string sSubKey, string sName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath(sSubKey)))
            {
                var value = key?.GetValue(sName);
                return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static void SetCUValue(string sName, string sValue)
        {
            SetCUValue(null, sName, sValue);
        }

        /// <summary>Writes a string value under the sub key (the product key itself when null), creating the key.</summary>
        public static void SetCUValue(string sSubKey, string sName, string sValue)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath(sSubKey)))
                key.SetValue(sName, sValue ?? string.Empty, RegistryValueKind.String);
        }

        public static void RemoveCUValue(string sName)
        {
            RemoveCUValue(null, sName);
        }

        /// <summary>Deletes the value under the sub key (the product key itself when null); a missing value is fine.</summary>
        public static void RemoveCUValue(string sSubKey, string sName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath(sSubKey), true))
                key?.DeleteValue(sName, false);
        }

        /// <summary>Every value of the sub key by name, or null when the sub key does not exist.</summary>
        public static Dictionary<string, string> GetCUValueList(string sSubKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath(sSubKey)))
            {
                if (key == null)
                    return null;
                var values = new Dictionary<string, string>();
                foreach (var name in key.GetValueNames())
                    values[name] = Convert.ToString(key.GetValue(name), CultureInfo.InvariantCulture);
                return values;
            }
        }

        /// <summary>
        /// Makes the sub key hold exactly these values: the listed ones are written and every other
        /// value of the key is deleted.
        /// </summary>
        public static void SetCUValueList(string sSubKey, Dictionary<string, string> values)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath(sSubKey)))
            {
                foreach (var name in key.GetValueNames())
                    if (values == null || !values.ContainsKey(name))
                        key.DeleteValue(name, false);
                if (values == null)
                    return;
                foreach (var pair in values)
                    key.SetValue(pair.Key, pair.Value ?? string.Empty, RegistryValueKind.String);
            }
        }

        private static string KeyPath(string sSubKey)
        {
            return string.IsNullOrEmpty(sSubKey) ? registryHome : registryHome + @"\" + sSubKey;
        }
    }
}
