/*
 * Edits an Outlook Recipients collection against address lists given as comma- or
 * semicolon-separated strings. ReplaceRecipients resolves each recipient and converts its address
 * to SMTP through COlUtils. It removes recipients that have no address or are not named in the To
 * or CC list, then adds every listed address that no kept recipient matched.
 * RemoveNoReplyEmailAddresses deletes the first recipient whose stored address equals a given
 * address, ignoring case. Each Recipient fetched from the collection is released with
 * Marshal.ReleaseComObject once checked.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using NLog;


namespace galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities
{
    public static class OutlookRecipientReplacer
    {
        static private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Exceptions thrown while reading or resolving a recipient are not caught here and reach
        /// the caller after that recipient is released, before any recipient is removed or added.
        /// </summary>
        public static void ReplaceRecipients(string sSource, Recipients recipientList, string sMsgGuid,
            string sToList, string sCcList)
        {
            Recipient recipient = null;
            // The JSON dump of the collection is built only when trace logging is on.
            if (logger.IsTraceEnabled)
                logger.Trace($"OutlookRecipientReplacer :: ReplaceRecipients: Input parameters: sSource = {sSource}, sMsgGuid = {sMsgGuid}, sToList = {sToList}, sCCList = {sCcList}, recipientList = {JsonConvert.SerializeObject(recipientList)}");
            logger.Info(string.Format("InspectorDS.ReplaceRecipients :: msg: '{0}'; toList: '{1}'; ccList: '{2}'; source: '{3}'",
                sMsgGuid, sToList, sCcList, sSource));

            // Null lists become empty so splitting never meets null, and lowering makes matching
            // case-insensitive.
            if (string.IsNullOrEmpty(sToList))
                sToList = "";
            else
                sToList = sToList.ToLower();

            if (string.IsNullOrEmpty(sCcList))
                sCcList = "";
            else
                sCcList = sCcList.ToLower();

            try
            {
                // Indices go on a stack so they are removed highest first, because removing a
                // lower index first would shift the later ones. With recipients 2 and 4 marked, 4
                // is removed, then 2, and both still name the intended entries.
                var recipientsToRemove = new Stack<int>();
                // Holds the lowered SMTP addresses of kept recipients. List entries are lowered
                // and trimmed too, so they compare directly when missing addresses are sought.
                var addressesChecked = new List<string>();
                for (var i = 1; i <= recipientList.Count; i++)
                {
                    try
                    {
                        recipient = recipientList[i];
                        if(!recipient.Resolved) recipient.Resolve();
                        var address = recipient.Address == null
                            ? string.Empty
                            : COlUtils.GetSMTPEmailAddress(recipient.Address.ToLower(),
                                COlState.exchangeModeLive);
                        if (string.IsNullOrEmpty(address))
                        {
                            logger.Info(
                                $"Recipient either has no address or couldn't get SMTP address. Removing recipient.\nRecipient name: {recipient.Name}\nRecipient address: {address}");
                            recipientsToRemove.Push(i);
                            continue;
                        }

                        address = address.ToLower();
                        // Membership in either list keeps the recipient; its To or CC type is left
                        // as it was.
                        if (IsListed(sToList, address) || IsListed(sCcList, address))
                        {
                            addressesChecked.Add(address);
                            continue;
                        }

                        recipientsToRemove.Push(i);
                        logger.Info(string.Format(
                            "InspectorDS.ReplaceRecipients :: Found and removed address '{0}' not pre-approved for msg '{1}' (source '{2}')",
                            address, sMsgGuid, sSource));
                    }
                    finally
                    {
                        // Released in finally so the reference is dropped on continue and on
                        // exceptions; nulling it keeps the outer finally from releasing it a
                        // second time.
                        if (recipient != null)
                        {
                            Marshal.ReleaseComObject(recipient);
                            recipient = null;
                        }
                    }
                }

                while (recipientsToRemove.Count > 0)
                {
                    recipientList.Remove(recipientsToRemove.Pop());
                }

                if (!string.IsNullOrEmpty(sToList))
                {
                    var addresses = Array.ConvertAll(sToList.Split(new[] {',', ';'}), a => a.Trim());
                    if (addresses != null && addresses.Length > 0)
                    {
                        foreach (var address in addresses)
                        {
                            // Empty entries come from separators with nothing between them, such
                            // as a trailing ";".
                            if (!string.IsNullOrEmpty(address) && !addressesChecked.Contains(address))
                            {
                                logger.Info(
                                    $"InspectorDS.ReplaceRecipients :: Adding missing pre-approved TO address '{address}' to msg '{sMsgGuid}' (source '{sSource}')");
                                recipientList.Add(address);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sCcList))
                {
                    var addresses = Array.ConvertAll(sCcList.Split(new[] {',', ';'}), a => a.Trim());
                    if (addresses != null && addresses.Length > 0)
                    {
                        foreach (var address in addresses)
                        {
                            if (!string.IsNullOrEmpty(address) && !addressesChecked.Contains(address))
                            {
                                logger.Info(
                                    $"InspectorDS.ReplaceRecipients :: Adding missing pre-approved CC address '{address}' to msg '{sMsgGuid}' (source '{sSource}')");
                                recipientList.Add(address);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                }
            }
        }

        /// <summary>
        /// Compares each trimmed entry exactly; callers pass a lowered list and address, which
        /// makes the test case-insensitive. An empty list splits to one empty entry, which never
        /// equals a non-empty address.
        /// </summary>
        private static bool IsListed(string sList, string address)
        {
            foreach (var entry in sList.Split(new[] {',', ';'}))
            {
                if (entry.Trim() == address) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true once a match is removed, so at most one recipient is removed per call.
        /// Returns false when none matches or when an exception is caught and logged.
        /// </summary>
        public static bool RemoveNoReplyEmailAddresses(string sSource, string sDoNotReplyEmailAddress,
            Recipients recipientList)
        {
            if (logger.IsTraceEnabled)
                logger.Trace($"OutlookRecipientReplacer :: RemoveNoReplyEmailAddresses: Input parameters: sSource: {sSource}, sDoNotReplyEmailAddress: {sDoNotReplyEmailAddress}, recipientList: {JsonConvert.SerializeObject(recipientList)}");
            Recipient recipient = null;
            try
            {
                for (var i = 1; i <= recipientList.Count; i++)
                {
                    try
                    {
                        recipient = recipientList[i];
                        if (recipient == null) continue;
                        var address = recipient.Address;
                        if (string.IsNullOrEmpty(address)) continue;
                        address = address.ToLower();
                        // The stored Address is compared without SMTP conversion, unlike in
                        // ReplaceRecipients.
                        if (address.Equals(sDoNotReplyEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                        {
                            logger.Info(string.Format(
                                "InspectorDS.ConfigureDS :: Found and removed do-not-reply-to from source '{0}'",
                                sSource));
                            // The method returns straight after removal, so the loop never
                            // continues over shifted indices; the inner finally still releases the
                            // recipient.
                            recipientList.Remove(i);
                            return true;
                        }
                    }
                    finally
                    {
                        if (recipient != null)
                        {
                            Marshal.ReleaseComObject(recipient);
                            recipient = null;
                        }
                    }
                }

                return false;
            }
            catch (Exception err)
            {
                logger.Info(err);
                return false;
            }
            finally
            {
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                }
            }
        }
    }
}
