using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Values of the add-in kept on disk across Outlook sessions, one file per key under the given
    /// folder, as JSON. EncryptionMethod and DecryptionMethod, when set, transform the text written
    /// to and read from each file (the add-in sets them before the first use, as for 002's
    /// ClientCache). With an expiry, an entry older than it counts as absent and is deleted.
    /// </summary>
    public class ApplicationPersistantCache
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const string FileExtension = ".cache";

        private readonly string folder;
        private readonly TimeSpan expiry;
        private readonly object sync = new object();

        public static Func<string, string> EncryptionMethod { get; set; }
        public static Func<string, string> DecryptionMethod { get; set; }

        /// <summary>
        /// Entries never expire.
        /// </summary>
        public ApplicationPersistantCache(string folder) : this(folder, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Entries expire the given time after they were last written; zero or less means never.
        /// </summary>
        public ApplicationPersistantCache(string folder, TimeSpan expiry)
        {
            this.folder = folder;
            this.expiry = expiry;
        }

        public bool Contains(string key)
        {
            return TryRead(key, out _);
        }

        /// <summary>
        /// False, with the default value, when the key is absent, expired, or its entry can't be
        /// read as a T.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            if (!TryRead(key, out var text))
            {
                return false;
            }
            try
            {
                value = JsonConvert.DeserializeObject<T>(text);
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Cache entry {key} is not a {typeof(T).Name}.");
                return false;
            }
        }

        /// <summary>
        /// Adds or replaces the entry; a failure to write is logged, not thrown.
        /// </summary>
        public void Insert(string key, object value)
        {
            if (key == null)
            {
                return;
            }
            try
            {
                var text = JsonConvert.SerializeObject(value);
                var encryption = EncryptionMethod;
                lock (sync)
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(FileOf(key), encryption != null ? encryption(text) : text, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Can't write cache entry {key}.");
            }
        }

        public void Remove(string key)
        {
            if (key == null)
            {
                return;
            }
            lock (sync)
            {
                var file = FileOf(key);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Deletes every entry of this cache; other files in the folder are left.
        /// </summary>
        public void RemoveAll()
        {
            lock (sync)
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }
                foreach (var file in Directory.GetFiles(folder, "*" + FileExtension))
                {
                    File.Delete(file);
                }
            }
        }

        private bool TryRead(string key, out string text)
        {
            text = null;
            if (key == null)
            {
                return false;
            }
            lock (sync)
            {
                var file = FileOf(key);
                if (!File.Exists(file))
                {
                    return false;
                }
                if (expiry > TimeSpan.Zero && File.GetLastWriteTimeUtc(file) + expiry < DateTime.UtcNow)
                {
                    File.Delete(file);
                    return false;
                }
                try
                {
                    var stored = File.ReadAllText(file, Encoding.UTF8);
                    var decryption = DecryptionMethod;
                    text = decryption != null ? decryption(stored) : stored;
                    return text != null;
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, $"Can't read cache entry {key}.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Keys may hold any character, so the file is named after the key's SHA-256 hash.
        /// </summary>
        private string FileOf(string key)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(folder, BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + FileExtension);
            }
        }
    }
}
