/*
 * Provides string helpers for case-insensitive comparison, for an MD5 digest written as
 * dash-separated hex, and for hex-to-byte parsing that strips other characters and looks up each
 * pair in a precomputed table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SecMsg.ClientLib.Extensions
{
    public static class StringExtensions
    {
        private static readonly System.Text.RegularExpressions.Regex hexRegex =
            new System.Text.RegularExpressions.Regex("[^a-f^A-F^0-9]+",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Maps each uppercase two-digit hex string from "00" through "FF" to its byte, so the
        /// input must be uppercased before lookup.
        /// </summary>
        private static readonly Dictionary<string, byte> xToB =
            Enumerable.Range(0, 256).Select(x => System.Tuple.Create(x.ToString("X2"), x)).
                ToDictionary(t => t.Item1, t2 => (byte)t2.Item2);

        public static bool EqualsIgnoreCase(this string source, string other)
        {
            return string.Equals(source, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string HashString(this string source)
        {
            using (var md5 = MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(source);
                byte[] hash = md5.ComputeHash(data);
                // Returns the 16 hash bytes as uppercase hex pairs joined by dashes.
                return BitConverter.ToString(hash);
            }
        }

        public static IEnumerable<byte> HexToBytes(this string source)
        {
            source = source.ToUpper();
            source = hexRegex.Replace(source, "");
            // Odd-length input gets a leading zero, so "ABC" becomes "0ABC" and yields 0x0A, 0xBC.
            if (source.Length % 2 == 1) source = "0" + source;
            for (int i = 0; i < source.Length; i += 2)
            {
                yield return xToB[source.Substring(i, 2)];
            }
        }
    }
}
