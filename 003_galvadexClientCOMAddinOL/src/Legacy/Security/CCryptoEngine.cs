using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace galvadex.Client.COMAddin.OL.Legacy.Security
{
    /// <summary>
    /// Protects what the add-in keeps on this computer (registry values, caches, message records,
    /// E2K signatures). One AES-256 key is derived (PBKDF2) from the Windows user and computer
    /// names with a constant salt, so the text stays readable for this user on this computer.
    /// The ciphertext is Base64 of a random IV followed by the AES-CBC data; line breaks and
    /// spaces in it (PrettyPrint64) are ignored when reading.
    /// </summary>
    public static class CCryptoEngine
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly byte[] KeySalt = Encoding.UTF8.GetBytes("galvadex.OutlookToolbar.CCryptoEngine.v1");
        private const int KeyIterations = 10000;
        private const int PrettyLineLength = 64;

        private static readonly Lazy<byte[]> key = new Lazy<byte[]>(() =>
        {
            var secret = Environment.UserDomainName + "\\" + Environment.UserName + "@" + Environment.MachineName;
            using (var derive = new Rfc2898DeriveBytes(secret, KeySalt, KeyIterations))
                return derive.GetBytes(32);
        });

        /// <summary>
        /// Encrypts text; empty text stays empty. DecryptBase reads the result as well as Decrypt,
        /// so both can undo it.
        /// </summary>
        public static string Encrypt(string sText)
        {
            if (string.IsNullOrEmpty(sText))
                return string.Empty;
            return EncryptBase(sText);
        }

        /// <summary>
        /// Decrypts what Encrypt or EncryptBase wrote. Empty text, or text that does not decrypt
        /// (another computer's, damaged), gives an empty string, which callers treat as no value.
        /// </summary>
        public static string Decrypt(string sText)
        {
            if (string.IsNullOrWhiteSpace(sText))
                return string.Empty;
            try
            {
                return DecryptBase(sText);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                logger.Info(ex, "CCryptoEngine.Decrypt :: The text cannot be decrypted; using an empty value.");
                return string.Empty;
            }
        }

        /// <summary>Encrypts text (null as empty) into Base64: a random IV followed by the AES-CBC data.</summary>
        public static string EncryptBase(string sText)
        {
            var plain = Encoding.UTF8.GetBytes(sText ?? string.Empty);
            using (var aes = Aes.Create())
            {
                aes.Key = key.Value;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        crypto.Write(plain, 0, plain.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypts what EncryptBase or Encrypt wrote; whitespace in the text is ignored. Throws
        /// FormatException or CryptographicException when the text is not such a ciphertext.
        /// </summary>
        public static string DecryptBase(string sText)
        {
            if (sText == null)
                throw new ArgumentNullException(nameof(sText));
            var data = Convert.FromBase64String(RemoveWhitespace(sText));
            using (var aes = Aes.Create())
            {
                var iv = new byte[aes.BlockSize / 8];
                if (data.Length < iv.Length * 2)
                    throw new CryptographicException("The text is too short to be an encrypted value.");
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.Key = key.Value;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// A salted hash of a secret, as lowercase hex (safe as a registry value name): PBKDF2 of
        /// the text, salted with the SHA-256 of sSalt. The same text and salt always give the same
        /// hash.
        /// </summary>
        public static string GeneratePasswordHash(string sPassword, string sSalt)
        {
            byte[] salt;
            using (var sha = SHA256.Create())
                salt = sha.ComputeHash(Encoding.UTF8.GetBytes(sSalt ?? string.Empty));
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(sPassword ?? string.Empty), salt, 1000))
                return ToHex(derive.GetBytes(20));
        }

        /// <summary>A new random key: 32 random bytes in Base64.</summary>
        public static string GetRandomKey()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>Breaks Base64 text into lines of 64 characters, for the body of a message.</summary>
        public static string PrettyPrint64(string sBase64)
        {
            if (string.IsNullOrEmpty(sBase64))
                return string.Empty;
            var text = RemoveWhitespace(sBase64);
            var result = new StringBuilder(text.Length + text.Length / PrettyLineLength * 2);
            for (var i = 0; i < text.Length; i += PrettyLineLength)
            {
                if (i > 0)
                    result.Append("\r\n");
                result.Append(text, i, Math.Min(PrettyLineLength, text.Length - i));
            }
            return result.ToString();
        }

        private static string RemoveWhitespace(string text)
        {
            var result = new StringBuilder(text.Length);
            foreach (var c in text)
                if (!char.IsWhiteSpace(c))
                    result.Append(c);
            return result.ToString();
        }

        private static string ToHex(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                result.Append(b.ToString("x2"));
            return result.ToString();
        }
    }
}
