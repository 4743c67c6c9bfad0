using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NLog;

namespace galvadex.Client.COMAddin.OL.Legacy
{
    /// <summary>
    /// General helpers of the legacy model: address checks, comma-separated address lists,
    /// default-secure matching, random names and opening a browser.
    /// </summary>
    public static class CUtils
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly Regex SingleEmailAddress = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?$",
            RegexOptions.Compiled);

        private const string PasswordChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>Whether the text is exactly one SMTP address (no name, no list).</summary>
        public static bool IsSingleEmailAddressValid(string sEmail)
        {
            return !string.IsNullOrEmpty(sEmail) && SingleEmailAddress.IsMatch(sEmail.Trim());
        }

        /// <summary>
        /// Normalises an address list in place: lower case, ',' as the only separator (';' is
        /// replaced), items trimmed, empty items dropped. For example " A@x.com;;b@y.com, " becomes
        /// "a@x.com,b@y.com".
        /// </summary>
        public static void NormalizeCSVList(ref string sList)
        {
            if (string.IsNullOrEmpty(sList))
            {
                sList = string.Empty;
                return;
            }
            sList = string.Join(",", ConvertCSVToList(sList.ToLower().Replace(';', ',')));
        }

        /// <summary>The non-empty, trimmed items of a comma-separated list.</summary>
        public static List<string> ConvertCSVToList(string sList)
        {
            if (string.IsNullOrEmpty(sList))
                return new List<string>();
            return sList.Split(',')
                .Select(item => item.Trim())
                .Where(item => item.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Whether any recipient matches an entry of the list: an entry with an "@" before its
        /// domain is an address matched whole; any other entry ("example.com", "@example.com") is a
        /// domain matched by the recipient's domain or a domain under it. Matching ignores case.
        /// matchingUsers gets each matching recipient once.
        /// </summary>
        public static bool RecipientContainsEmailOrDomains(List<string> toList, List<string> ccList, List<string> bccList,
            List<string> emailsOrDomains, out List<string> matchingUsers)
        {
            matchingUsers = new List<string>();
            if (emailsOrDomains == null || emailsOrDomains.Count == 0)
                return false;

            var recipients = (toList ?? new List<string>())
                .Concat(ccList ?? new List<string>())
                .Concat(bccList ?? new List<string>());
            foreach (var recipient in recipients)
            {
                var address = recipient.Trim();
                var at = address.LastIndexOf('@');
                var domain = at >= 0 ? address.Substring(at + 1) : string.Empty;
                foreach (var entry in emailsOrDomains.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()))
                {
                    bool match;
                    if (entry.IndexOf('@') > 0)
                    {
                        match = string.Equals(address, entry, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        var entryDomain = entry.TrimStart('@', '*', '.');
                        match = domain.Length > 0 && entryDomain.Length > 0
                            && (string.Equals(domain, entryDomain, StringComparison.OrdinalIgnoreCase)
                                || domain.EndsWith("." + entryDomain, StringComparison.OrdinalIgnoreCase));
                    }
                    if (match)
                    {
                        if (!matchingUsers.Contains(address, StringComparer.OrdinalIgnoreCase))
                            matchingUsers.Add(address);
                        break;
                    }
                }
            }
            return matchingUsers.Count > 0;
        }

        /// <summary>
        /// Whether the text matches any of the patterns (regular expressions, ignoring case).
        /// Each matched text is added once to matchingKeywords; a pattern that is not a valid
        /// expression is logged and skipped.
        /// </summary>
        public static bool MessageContainsKeywords(List<string> patterns, string sText, List<string> matchingKeywords)
        {
            if (patterns == null || string.IsNullOrEmpty(sText))
                return false;
            var found = false;
            foreach (var pattern in patterns.Where(p => !string.IsNullOrEmpty(p)))
            {
                Match match;
                try
                {
                    match = Regex.Match(sText, pattern, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2));
                }
                catch (ArgumentException ex)
                {
                    logger.Info(ex, "CUtils.MessageContainsKeywords :: Skipping the pattern '{0}'.", pattern);
                    continue;
                }
                catch (RegexMatchTimeoutException ex)
                {
                    logger.Info(ex, "CUtils.MessageContainsKeywords :: The pattern '{0}' took too long.", pattern);
                    continue;
                }
                if (!match.Success)
                    continue;
                found = true;
                if (matchingKeywords != null && !matchingKeywords.Contains(match.Value, StringComparer.OrdinalIgnoreCase))
                    matchingKeywords.Add(match.Value);
            }
            return found;
        }

        /// <summary>A random text of letters and digits (usable in a file name).</summary>
        public static string GetRandomPassword(int iLength)
        {
            if (iLength <= 0)
                return string.Empty;
            var bytes = new byte[iLength];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var result = new StringBuilder(iLength);
            foreach (var b in bytes)
                result.Append(PasswordChars[b % PasswordChars.Length]);
            return result.ToString();
        }

        /// <summary>
        /// Opens the address with the browser program given by its path; without a path the
        /// system's default handler opens it.
        /// </summary>
        public static void OpenBrowser(string sBrowser, string sUrl)
        {
            if (string.IsNullOrEmpty(sBrowser))
            {
                OpenDefaultBrowser(sUrl);
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(sBrowser, "\"" + sUrl + "\"") { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                logger.Info(ex, "CUtils.OpenBrowser :: '{0}' could not open '{1}'. Using the default handler.", sBrowser, sUrl);
                OpenDefaultBrowser(sUrl);
            }
        }

        /// <summary>
        /// The program of the user's default web browser, from the http association in the
        /// registry; empty when it cannot be found.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            try
            {
                string progId;
                using (var choice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                    progId = choice?.GetValue("ProgId") as string;
                if (string.IsNullOrEmpty(progId))
                    progId = "http";
                string command;
                using (var open = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                    command = open?.GetValue(null) as string;
                if (string.IsNullOrEmpty(command))
                    return string.Empty;
                command = command.Trim();
                if (command.StartsWith("\""))
                {
                    var end = command.IndexOf('"', 1);
                    return end > 1 ? command.Substring(1, end - 1) : string.Empty;
                }
                var exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return exe > 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
            }
            catch (Exception ex)
            {
                logger.Info(ex, "CUtils.GetDefaultBrowser :: Cannot read the default browser.");
                return string.Empty;
            }
        }

        /// <summary>Opens the address or file with the program the system associates with it.</summary>
        public static void OpenDefaultBrowser(string sUrl)
        {
            if (string.IsNullOrEmpty(sUrl))
                return;
            try
            {
                Process.Start(new ProcessStartInfo(sUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                logger.Info(ex, "CUtils.OpenDefaultBrowser :: Cannot open '{0}'.", sUrl);
            }
        }
    }
}
