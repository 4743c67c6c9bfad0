/*
 * Keeps answers to requests as files under one folder and reads them back, with an age limit taken
 * from the request type's CacheSettingsAttribute. Typed calls go through IsCached, which allows
 * caching only when the folder is set and the attribute is present, and which also yields the age
 * limit. KeyOf and FileOf turn a request into a file name, and TryRead and Write do the file work
 * under one lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NLog;
using SecMsg.ClientLib.Extensions;
using ServiceStack;

namespace SecMsg.ClientLib
{
    /// <summary>
    /// The answers of one account kept on disk, one file per key under the given folder. A request
    /// is keyed by its type and its values, and is kept only when its type is marked
    /// [CacheSettings]; string keys are always kept. With a null path nothing is kept.
    /// EncryptionMethod and DecryptionMethod, when set, transform the text written to and read
    /// from each file.
    /// </summary>
    public class ClientCache
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly string path;
        private readonly object sync = new object();

        /// <summary>
        /// Static, so one pair serves every ClientCache; Write applies the first and TryRead the
        /// second, so they must undo each other for entries to read back.
        /// </summary>
        public static Func<string, string> EncryptionMethod { get; set; }
        public static Func<string, string> DecryptionMethod { get; set; }

        public ClientCache(string path)
        {
            this.path = path;
        }

        public bool TryGet<T>(IReturn<T> key, out T value)
        {
            value = default(T);
            if (!IsCached(key, out var expiration))
                return false;
            if (!TryRead(KeyOf(key), expiration, out var text))
                return false;
            value = JsonConvert.DeserializeObject<T>(text);
            return true;
        }

        public void Insert<T>(IReturn<T> key, T value)
        {
            // A type without [CacheSettings] is never written, so its answers are always fetched
            // again.
            if (IsCached(key, out _))
                Write(KeyOf(key), JsonConvert.SerializeObject(value));
        }

        public void Remove<T>(IReturn<T> key)
        {
            // Unlike Insert, removal does not look at the attribute; the file is deleted whatever
            // the request type.
            if (path == null)
                return;
            lock (sync)
            {
                var file = FileOf(KeyOf(key));
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        public bool Contains(IReturn key)
        {
            return IsCached(key, out var expiration) && TryRead(KeyOf(key), expiration, out _);
        }

        public bool TryGet(string key, out string value)
        {
            return TryRead("string:" + key, null, out value);
        }

        public void Insert(string key, string value)
        {
            Write("string:" + key, value);
        }

        bool IsCached(IReturn key, out double? expirationInDays)
        {
            var settings = key.GetType().GetCustomAttributes(typeof(CacheSettingsAttribute), true).FirstOrDefault() as CacheSettingsAttribute;
            // A zero or negative ExpirationInDays, or a missing attribute, gives null, which
            // TryRead treats as no age limit; e.g. 0.5 keeps an entry for twelve hours after its
            // last write.
            expirationInDays = settings?.ExpirationInDays > 0 ? settings.ExpirationInDays : (double?)null;
            return path != null && settings != null;
        }

        static string KeyOf(IReturn key)
        {
            // Two requests of one type with equal serialized values share an entry; the type name
            // keeps equal values of different types apart.
            return key.GetType() + ":" + JsonConvert.SerializeObject(key);
        }

        string FileOf(string key)
        {
            return Path.Combine(path, key.HashString().Replace("-", "") + ".cache");
        }

        bool TryRead(string key, double? expirationInDays, out string value)
        {
            value = null;
            if (path == null)
                return false;
            lock (sync)
            {
                var file = FileOf(key);
                if (!File.Exists(file))
                    return false;
                // An entry past its age counts as absent, but its file stays until a later Write
                // replaces it or Remove deletes it.
                if (expirationInDays.HasValue && File.GetLastWriteTimeUtc(file).AddDays(expirationInDays.Value) < DateTime.UtcNow)
                    return false;
                try
                {
                    var text = File.ReadAllText(file, Encoding.UTF8);
                    value = DecryptionMethod != null ? DecryptionMethod(text) : text;
                    return true;
                }
                catch (Exception e)
                {
                    // A failed read or decryption is logged and reported as a miss, not thrown.
                    logger.Warn(e, "Can't read cache entry {0}.", file);
                    return false;
                }
            }
        }

        void Write(string key, string value)
        {
            if (path == null)
                return;
            lock (sync)
            {
                // The folder is created before each write, so a cache whose folder does not exist
                // yet works from its first Insert.
                Directory.CreateDirectory(path);
                File.WriteAllText(FileOf(key), EncryptionMethod != null ? EncryptionMethod(value) : value, Encoding.UTF8);
            }
        }
    }
}
