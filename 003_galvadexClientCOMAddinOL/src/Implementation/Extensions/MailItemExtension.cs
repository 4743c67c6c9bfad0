using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using Exception = System.Exception;
using RdoPropType = Redemption.RdoPropType;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    /// <summary>
    /// Extension helpers over Outlook mail items; most methods wrap each COM object they touch in a
    /// CComContainer, so those objects are released when its using block ends.
    /// </summary>
    public static class MailItemExtension
    {
        // http://msdn.microsoft.com/en-us/library/office/cc815472.aspx
        private const string TransportMessageHeadersSchema =
            "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        private const string InternetHeadersNamespace =
            "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        /// <summary>
        /// Headers are matched one at a time in the transport header block. A folded continuation
        /// line (CRLF followed by a space or tab) stays part of the value, so "X-A: one\r\n
        /// two\r\n" yields one value, "one\r\n two". A header only matches when it ends in CRLF, so
        /// a final line without one is not returned.
        /// </summary>
        private static readonly Regex HeaderRegex =
            new Regex(
                // header key in group
                @"^(?<header_key>[-A-Za-z0-9]+)" +
                // an optional whitespace between header key and :
                // and then the actual :
                "(?<seperator>:[ \t]*)" +
                // header value in a group
                // (?:...) are non grouping, 
                // a | b means a or b,
                // so the header value is a series of non \r or \n chars or a newline uif immediately 
                // followed by at least one whitespace character
                @"(?<header_value>([^\r\n]|\r\n[ \t]+)*)" +
                // up until next header
                @"(?<terminator>\r\n)",
                RegexOptions.Multiline |
                RegexOptions.Compiled);

        /// <summary>
        /// Shared by every method in this class.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        //new code to use Cloud unique Id
        private static HashAlgorithm hash = new SHA256CryptoServiceProvider();

        /// <summary>
        /// A message counts as secure when its body holds an E2K block, or failing that, when it
        /// carries a non-empty X-Secure-Message-Id header. A null item is never secure.
        /// </summary>
        public static bool IsSecureMessage(this _MailItem mailItem)
        {
            if (mailItem == null)
                return false;

            int pos;
            int len;
            bool isEmail2Message = CE2mItem.FindE2K(mailItem.GetMailItemBody(), out pos, out len);

            // The header is checked only when the body search fails, so a body match never costs a
            // property read.
            if(!isEmail2Message)
                return !String.IsNullOrEmpty(mailItem.GetXHeader("X-Secure-Message-Id"));

            return isEmail2Message
                ;
        }

        /// <summary>
        /// Returns true for unsent items. For sent items on Outlook 2013 and later (major version
        /// 15 or higher), it also checks the active inline response. Any COM error is logged and
        /// reported as false.
        /// </summary>
        public static bool IsComposing(this _MailItem mailItem)
        {
            try
            {

                // NOTE: sent property must be set to false to indicate it is a draft!
                if (!mailItem.Sent)
                    return true;

                if (AddinModule.CurrentInstance.HostMajorVersion >= 15)
                {
                    // ActiveInlineResponse is reached through dynamic because the interop type
                    // this code binds against does not expose it. The result is null when no
                    // inline reply or forward is open.
                    var activeInlineResponse = ((dynamic)AddinModule.CurrentInstance.outlookApp.ActiveExplorer()).ActiveInlineResponse as _MailItem;

                    if (activeInlineResponse != null)
                       return false; // replying/fwding inline

                    // This line is reached only when activeInlineResponse is null, so IsSame is
                    // true here only if mailItem is also null.
                    return IsSame(mailItem, activeInlineResponse); // return true if the message is not active inline response
                }
                
            }
            catch (System.Exception e)
            {
                MailItemExtension.logger.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the raw E2K text cut out of the body using the position and length that FindE2K
        /// reports, or null when there is none.
        /// </summary>
        public static string GetE2k(this _MailItem mailItem)
        {
            if (mailItem == null)
                return null;

            int pos;
            int len;
            var body = mailItem.GetMailItemBody();

            if(CE2mItem.FindE2K(body, out pos, out len))
                return body.Substring(pos, len);

            return null;
        }

        public static string GetDraftId(this _MailItem mailItem)
        {
            return mailItem.GetDraftIDFromUserProp();
        }

        /// <summary>
        /// The file name is lower-cased but the HTML body is not, so the match is case-sensitive
        /// against the lower-cased name. Only by-value attachments are considered.
        /// </summary>
        public static bool IsEmbeddedAttachment(this _MailItem mailItem, Attachment attachment)
        {
            if (attachment.Type != OlAttachmentType.olByValue)
                return false;
            // The name is escaped so that dots and other regex characters in file names match
            // literally.
            var name = Regex.Escape(attachment.FileName.ToLower());
            return Regex.IsMatch(mailItem.HTMLBody, $"cid:{name}|src=\"{name}\"");
        }

        public static string GetSearchKey(this MailItem mailItem)
        {
            using (var cc = new CComContainer())
                return GetSearchKey((cc.Add(mailItem.AsRdoMail())));
        }

        /// <summary>
        /// PR_SEARCH_KEY comes back as an object array of boxed bytes. Each element is unboxed to a
        /// byte before being Base64-encoded, so the same key always gives the same string.
        /// </summary>
        public static string GetSearchKey(this Redemption.RDOMail rdom)
        {
            using (var ccm = new CComContainer())
            {
                return Convert.ToBase64String(((object[])rdom[Redemption.MAPITags.PR_SEARCH_KEY]).Select(o => (byte)o).ToArray());
            }
        }

        /// <summary>
        /// Extension that compares two instances of Microsoft.Office.Interop.Outlook._MailItem.
        /// NOTE: Caller is responsible for releasing the references.
        /// </summary>
        /// <remarks>
        /// Details on why we cannot compare the instance by pointer and why we need to use dedicated extension method:
        /// <para><see href="http://stackoverflow.com/a/546541/697976"/></para>
        /// <para><see href="http://stackoverflow.com/questions/23276786/compare-two-com-objects-in-net"/></para>
        /// </remarks>
        /// <param name="self">Current mail instance</param>
        /// <param name="other">A mail instance to compare too</param>
        /// <returns>True when they are the same, false otherwise</returns>
        public static bool IsSame(this _MailItem self, _MailItem other)
        {
            // Two nulls count as the same item. A null and a non-null item never do.
            if (self == null && other == null)
                return true; // both are null
            if (self == null || other == null)
                return false; // one of these is null and one is not

            // SentOn is compared first as a cheap check before the more costly Torvelia IDs are
            // built.
            if (self.SentOn != other.SentOn)
                return false; // one is sent, and the other isn't -> not the same

            // retrieve the torvelia item id
            string selfTorveliaItemId = self.GetTorveliaItemId();
            string otherTorveliaItemId = other.GetTorveliaItemId();

            // compare those, they are exactly the same
            return selfTorveliaItemId == otherTorveliaItemId;
        }

        /// <summary>
        /// Whether the message was created as the result of an autoretrieval.
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public static bool IsAutoRetrieved(this _MailItem mailItem)
        {
            var cirId = mailItem.GetTorveliaItemId();
            return AddinModule.CurrentInstance.AutoRetrieveCache.Contains(cirId);
        }

        /// <summary>
        /// This RDO variant returns "torvelia-secure-sk-" followed by the Base64 search key without
        /// hashing it. The _MailItem variant hashes the key, so the two overloads give different
        /// IDs for the same message.
        /// </summary>
        public static string GetTorveliaItemId(this Redemption.RDOMail mailItem)
        {
            using (CComContainer cc = new CComContainer())
            {
                string searchKey = null;

                if (mailItem == null)
                    return null;

                try
                {
                    searchKey = mailItem.GetSearchKey();

                    if (!String.IsNullOrEmpty(searchKey))
                        return String.Format("torvelia-secure-sk-{0}", searchKey);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Cannot get e2k for mail item.");
                }

            }

            return null;
        }

        /// <summary>
        /// Builds an ID string for a mail item. Sources are tried in order, and the first one that
        /// yields a value decides the prefix: hashed search key, then entry ID with E2K, then an
        /// E2K hash code, then the X-Secure-Message-Id header, then a draft ID hash, then the entry
        /// ID, and finally a hash of the subject, attachments, recipients and body.
        /// </summary>
        [ComVisible(false)]
        public static string GetTorveliaItemId(this _MailItem mailItem)
        {
            using (CComContainer cc = new CComContainer())
            {
                string entryId = null;
                string e2K = null;
                string searchKey = null;

                if (mailItem == null)
                    return null;

                try
                {
                    searchKey = ((MailItem) mailItem).GetSearchKey();
                    // The key is turned into lowercase hex of its SHA-256 hash: 32 bytes give 64
                    // hex characters. The shared hash instance is reused on every call.
                    searchKey = BitConverter.ToString(MailItemExtension.hash.ComputeHash(Encoding.UTF8.GetBytes(searchKey)))
                    .Replace("-", "")
                    .ToLower();

                    if (!String.IsNullOrEmpty(searchKey))
                    {
                        // The log line and the return carry the same hashed key.
                        logger.Trace("MailItemExtension :: GetTorveliaItemId 1 :: '" + searchKey + "'");
                        return "torvelia-secure-sk-" + searchKey;
                    }

                    entryId = mailItem.EntryID;
                    // This hashes searchKey again, not EntryID, so entryId ends up equal to the
                    // hashed search key computed above.
                    entryId = BitConverter.ToString(MailItemExtension.hash.ComputeHash(Encoding.UTF8.GetBytes(searchKey)))
                    .Replace("-", "")
                    .ToLower();
                    
                    e2K = mailItem.GetE2k();

                    if (e2K != null
                        && !String.IsNullOrEmpty(entryId))
                    {
                        logger.Trace("MailItemExtension :: GetTorveliaItemId 2 :: '" + entryId + "'");
                        return "torvelia-secure-" + entryId;
                    }

                    if (e2K != null)
                    {
                        // String.GetHashCode is not guaranteed to be stable across processes or
                        // runtime versions, so IDs built from it may differ between runs.
                        int hash = e2K.GetHashCode();
                        logger.Trace($"MailItemExtension :: GetTorveliaItemId 3 :: '{hash}'");
                        return $"torvelia-secure-{hash}";
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex,"Cannot get e2k for mail item.");
                }

                // This runs whenever no earlier branch has returned, including after an exception
                // in the block above.
                string xHeader = mailItem.GetXHeader("X-Secure-Message-Id");
                logger.Trace("MailItemExtension :: GetTorveliaItemId 4 :: '" + xHeader + "'");
                if (!String.IsNullOrEmpty(xHeader))
                {
                    if (!String.IsNullOrEmpty(entryId))
                    {
                        logger.Trace("MailItemExtension :: GetTorveliaItemId 5 :: '" + entryId + "'");
                        return "torvelia-secure-" + entryId;
                    }

                    logger.Trace("MailItemExtension :: GetTorveliaItemId 6 :: '" + xHeader + "'");
                    return "torvelia-secure-" + xHeader;
                }

                string draftId = mailItem.GetDraftId();
                if (draftId != null)
                {
                    // Drafts get their own prefix, so a draft ID never collides with a
                    // secure-message ID.
                    int hash = draftId.GetHashCode();
                    logger.Trace($"MailItemExtension :: GetTorveliaItemId 7 :: '{hash}'");
                    return $"torvelia-draft-{hash}";
                }

                if (!String.IsNullOrEmpty(entryId))
                {
                    logger.Trace("MailItemExtension :: GetTorveliaItemId 8 :: '" + entryId + "'");
                    return "non-secure-" + entryId;
                }

                // The last resort when there is no usable ID: the subject, attachment count and
                // names, recipient address, name and entry ID, and both the HTML and plain bodies
                // are hashed together. Any edit to these parts changes the result.
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}|", mailItem.Subject);
                var attachments = cc.Add(mailItem.Attachments);
                sb.AppendFormat("{0}|", attachments.Count);
                foreach (Attachment a in cc.AddRange(attachments))
                {
                    // OLE attachments are given a fixed marker instead of a file name.
                    if (a.Type == OlAttachmentType.olOLE)
                        sb.AppendFormat("{0}:OLE|", a.DisplayName);
                    else
                        sb.AppendFormat("{0}:{1}|", a.DisplayName, a.FileName);
                }
                foreach (Recipient r in cc.AddRange(mailItem.Recipients))
                {
                    sb.AppendFormat("{0}|{1}|{2}", r.Address, r.Name, r.EntryID);
                }
                sb.Append(mailItem.HTMLBody);
                sb.Append(mailItem.Body);
                int noEidHash = sb.ToString().GetHashCode();
                logger.Trace($"MailItemExtension :: GetTorveliaItemId 9 :: '{noEidHash}'");
                return $"non-secure-noeid-{noEidHash}";
            }
        }

        /// <summary>
        /// Each attachment is represented by its file name. If reading FileName throws, the display
        /// name is used instead. If the result is empty, the Redemption ContentID is used. The
        /// predicate is applied to each value in turn until one matches.
        /// </summary>
        public static bool ContainsAttachment(this _MailItem mailItem, Func<string, bool> matchFunc)
        {
            using (var cc = new CComContainer())
                return cc.AddRange(cc.Add(mailItem.Attachments)).Select(a =>
                {
                    // Avoid fetching the properties twice
                    string cid = string.Empty;
                    try {
                        cid = a.FileName;
                    } catch {
                        cid = a.DisplayName;
                    }
                    if (String.IsNullOrEmpty(cid))
                    {
                        // A new RDO session is created for each empty name, sharing Outlook's MAPI
                        // session so the attachment can be opened through Redemption.
                        Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                        session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                        cid = ((Redemption.RDOAttachment)session.GetRDOObjectFromOutlookObject(a)).ContentID;
                    }
                    return cid;
                }).Any(matchFunc);
        }


        /// <summary>
        /// Each path is attached by value, in the order given.
        /// </summary>
        public static void AddAttachments(this _MailItem mailItem, IEnumerable<string> files)
        {
            using (var cc = new CComContainer())
            {
                var attList = cc.Add(mailItem.Attachments);
                foreach (var f in files)
                {
                    attList.Add(f, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue);
                }
            }
        }

        /// <summary>
        /// Removes attachments that match the excludingRegex if specified. 
        /// Matches are performed against the attachment FileName.
        /// Returns a list of the filenames of the removed attachments.
        /// </summary>
        public static IEnumerable<string> RemoveAttachments(this _MailItem mailItem, string excludingRegex = null)
        {
            Regex exRegex = null;
            if (excludingRegex != null)
            {
                exRegex = new Regex(excludingRegex);
            }

            using (var cc = new CComContainer())
            {
                var attList = cc.Add(mailItem.Attachments);

                // The below implementation exists to avoid the error enumerating the attachments
                // when there are both filtered and removed attachments. Excluded attachments
                // are added to a list of indexes to process first.

                //Get the index of the attachments
                List<int> indexes = new List<int>();
                // Outlook attachment collections are 1-based.
                for (int i = 1; i <= attList.Count; i++)
                {
                    var att = cc.Add(attList[i]);
                    if (exRegex != null)
                    {
                        try
                        {
                            if (exRegex.IsMatch(att.FileName))
                            {
                                //skip
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    indexes.Add(i);
                }

                //Create directory
                string filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(filePath);

                var ret = new List<string>();

                // Indexes are processed from highest to lowest, so removing one never shifts the
                // index of an attachment still waiting to be processed. For example, with indexes
                // [1, 3], index 3 is removed first, and index 1 stays valid.
                indexes.Reverse();
                foreach (int i in indexes)
                {
                    var att = cc.Add(attList[i]);
                    // Only the last path segment of the attachment name is used, so the file lands
                    // directly inside the temporary folder.
                    string fullPath = System.IO.Path.Combine(filePath, System.IO.Path.GetFileName(att.FileName));

                    try
                    {
                        string dirFull = System.IO.Path.GetFullPath(filePath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                        // The resolved path must stay inside the temporary folder. Any name that
                        // would land outside it is skipped, and that attachment is neither saved
                        // nor removed.
                        if (!System.IO.Path.GetFullPath(fullPath).StartsWith(dirFull, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        if (System.IO.File.Exists(fullPath))
                        {
                            System.IO.File.Delete(fullPath);
                        }
                        att.SaveAsFile(fullPath);
                        ret.Add(fullPath);
                        // The attachment is removed only after SaveAsFile has succeeded, so a
                        // failed save leaves it on the item.
                        attList.Remove(i);
                    }
                    catch
                    {
                        // Don't do anything, but allow the processing to continue
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Tries to find the parent of the provided MailItem by looking up mail using ConversationTopic
        /// and then (inside restrict condition) compares conversation indexes. 
        /// If succeeds, the parent mail found is returned (else null).
        /// </summary>
        /// <param name="childMailItem">The mail for which to find the parent for</param>
        /// <returns>MailItem or null</returns>
        public static _MailItem FindParent(this _MailItem childMailItem)
        {
            _MailItem parent = null;

            try
            {
                using (var cc = new CComContainer())
                {
                    MAPIFolder folder = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer().CurrentFolder);
                    // The last 10 characters of the child's conversation index are dropped. The
                    // parent's index is compared as it stands, so a match means the parent's index
                    // equals the child's index without those final 10 characters. A child index
                    // shorter than 10 characters throws, and the method returns null.
                    string childConversatioIndexTrim = childMailItem.ConversationIndex.Substring(0, childMailItem.ConversationIndex.Length - 10);

                    // The topic is wrapped in double quotes for the Restrict filter, and any
                    // embedded double quote is doubled.
                    string filter = string.Format("[ConversationTopic] = {0}{1}{2}", '"', childMailItem.ConversationTopic?.Replace("\"", "\"\""), '"');
                    foreach (_MailItem parentToBe in folder.Items.Restrict(filter).Cast<_MailItem>())
                    {

                        // Only the first match is kept. Every other item is handed to the
                        // container for release, but the returned parent is not, so the caller
                        // must release it.
                        if ((parentToBe.ConversationIndex.Substring(0, parentToBe.ConversationIndex.Length))
                                == childConversatioIndexTrim && parent == null)
                        {
                            parent = parentToBe;
                        }
                        else
                        {
                            cc.Add(parentToBe);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a missing topic or index, is treated as "no parent".
                logger.Error(ex, "FindParrent", "Ignoring exception and returning null (no parent item found).");
            }

            return parent;
        }

        /// <summary>
        /// Retrieves all headers values with name
        /// This can yield none, one or several results
        /// Each header may have a list of ; seperated values
        /// </summary>
        /// <param name="mailItem"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string[] Headers(this MailItem mailItem, string name)
        {
            var headers = mailItem.HeaderLookup();
            // HeaderLookup returns null when the item has no transport headers, and an empty
            // array is returned then.
            if (headers != null && headers.Contains(name))
                return headers[name].ToArray();

            return new string[] { };
        }

        // maybe not save. if not for of transport headers
        // for all searches we could check message properties first
        public static ILookup<string, string> HeaderLookup(this MailItem mailItem)
        {
            var headerString = mailItem.HeaderString();

            if (headerString == null)
                return null;
            try
            {
                return
                    HeaderRegex.Matches(headerString)
                        .Cast<Match>()
                        .ToLookup(
                            h => h.Groups["header_key"].Value,
                            h => h.Groups["header_value"].Value);
            }
            catch (System.Exception ex)
            {
                MailItemExtension.logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads PR_TRANSPORT_MESSAGE_HEADERS through the PropertyAccessor. Items that were never
        /// sent over a transport, such as drafts, make this throw, and the method returns null.
        /// </summary>
        public static string HeaderString(this MailItem mailItem)
        {
            using (var cc = new CComContainer())
            {

                try
                {
                    dynamic propertyAccessor = cc.Add(mailItem.PropertyAccessor);
                    return
                        (string)
                            propertyAccessor.GetProperty(TransportMessageHeadersSchema);
                }
                catch (System.Exception ex)
                {
                    MailItemExtension.logger.Error(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Set a custom email X header
        /// </summary>
        /// <param name="mailItem">Mailitem to set the header value for</param>
        /// <param name="name">Name of the header value</param>
        /// <param name="value">The new value</param>
        public static void SetXHeader(this MailItem mailItem, string name, string value)
        {
            using (var cc = new CComContainer())
                cc.Add(mailItem.PropertyAccessor).SetProperty(InternetHeadersNamespace + name, value);
        }

        public static void RemoveXHeader(this _MailItem mailItem, string name)
        {
            // The property is looked up under the same GUID as InternetHeadersNamespace and cleared
            // through Redemption instead of the Outlook PropertyAccessor.
            var rdo = ((MailItem)mailItem).AsSafeMail();
            int tag = rdo.GetIDsFromNames(
                "{00020386-0000-0000-C000-000000000046}",
                name);

            // GetIDsFromNames returns the property ID without a type, so the PT_STRING8 type is
            // OR-ed in to form a full tag. This is the ANSI string type, not Unicode.
            tag |= (int)RdoPropType.PT_STRING8;

            rdo[tag] = null;
        }

        /// <summary>
        /// Reads the named property as an ANSI string. A missing property or any other error yields
        /// null.
        /// </summary>
        public static string GetXHeader(this Redemption.RDOMail mail, string name)
        {

            try
            {
                int tag = mail.GetIDsFromNames(
                        "{00020386-0000-0000-C000-000000000046}",
                        name);
                tag |= (int)RdoPropType.PT_STRING8;
                return (string)mail[tag];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves the values of the specified headers
        /// </summary>
        /// <param name="mail">The mail the properties should be retrieved from</param>
        /// <param name="fallbackUsed">Used to determine if one or several fallback header parsings had to be employed</param>
        /// <param name="names">The names of the headers</param>
        /// <returns>Dictionary with the name as key and the value of the header as the value. Empty on problems</returns>
        public static Dictionary<string, string> GetXHeaders(this _MailItem mailItem, out bool fallbackUsed, params string[] names)
        {
            //Only used to see how bad this situation is
            fallbackUsed = false;

            using (var cc = new CComContainer())
            {
                var result = new Dictionary<string, string>();

                try
                {
                    var propertyAccessor = cc.Add(mailItem.PropertyAccessor);
                    string allHeaders = null;

                    foreach (var name in names)
                    {
                        try
                        {
                            var value = propertyAccessor.GetProperty(InternetHeadersNamespace + name);
                            result[name] = (string)value;
                        }
                        catch (Exception)
                        {
                            //Try the fallback method
                            if (allHeaders == null)
                                allHeaders = mailItem.GetAllXHeaders();

                            if (allHeaders != null)
                            {
                                // The name is put into the pattern without escaping, so regex
                                // characters in it take effect. The match is not anchored at the
                                // start of a line, so a header whose name ends with this name also
                                // matches.
                                Regex re = new Regex(name + @":\s*(\S*)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                                var match = re.Match(allHeaders);
                                if (match.Success)
                                {
                                    result[name] = match.Groups[1].Value;
                                    fallbackUsed = true;
                                    MailItemExtension.logger.Warn("Used fallback (manual parse) to get X-Header \"" + name  + "\"");
                                }
                            }
                            else
                            {
                                MailItemExtension.logger.Warn("Can't get " + name + ".");
                                //ignore missing property
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                return result;
            }
        }

        public static string GetXHeader(this _MailItem mailItem, string name)
        {
            // The name is lower-cased before the property lookup, so the property read is always
            // the lower-case name. An empty name is left as it is.
            if (!String.IsNullOrEmpty(name))
                name = name.ToLower();
            if (mailItem == null)
                return null;
            string result = null;

            using (var cc = new CComContainer())
            {
                try
                {
                    result = (string)cc.Add(mailItem.PropertyAccessor).GetProperty(InternetHeadersNamespace + name);
                    return result;
                }
                catch (Exception)
                {
                    // ignore missing property
                    MailItemExtension.logger.Info("Message does not have " + name + " header.");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the raw transport header block, or null when the property is not a string.
        /// </summary>
        public static string GetAllXHeaders(this _MailItem mailItem)
        {
            var dict = ((MailItem)mailItem).AsSafeMail()[(int)Redemption.MAPITags.PR_TRANSPORT_MESSAGE_HEADERS];
            return dict as string;
        }

        /// <summary>
        /// This is an iterator, so the container and the collection stay open until enumeration
        /// ends or is disposed.
        /// </summary>
        public static IEnumerable<string> GetAllAttachmentNames(this _MailItem mailItem)
        {
            using (var cc = new CComContainer())
                foreach (var attachment in cc.AddRange(cc.Add(mailItem.Attachments)))
                {
                    yield return attachment.FileName;
                }

        }

        /// <summary>
        /// The caller owns the returned SafeMailItem. It wraps the given Outlook item without
        /// copying it.
        /// </summary>
        public static Redemption.SafeMailItem AsSafeMail(this MailItem mailItem)
        {
            var item = Redemption.RedemptionLoader.NewSafeMailItem();
            item.Item = mailItem;
            return item;
        }

        /// <summary>
        /// The Outlook Session is released when the container is disposed, but the new RDO session
        /// and the returned RDOMail are not, so the caller must release them.
        /// </summary>
        public static Redemption.RDOMail AsRdoMail(this MailItem mailItem)
        {
            using (var cc = new CComContainer())
            {
                Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                return ((Redemption.RDOMail)session.GetRDOObjectFromOutlookObject(mailItem));
            }
        }

        /// <summary>
        /// Walks up from the item's folder to the top of the store, keeping the last three paths
        /// seen. It returns the path two levels below the topmost folder reached. For example, with
        /// the chain "\\Mailbox\Inbox\Sub" → "\\Mailbox\Inbox" → "\\Mailbox" → root "", the result
        /// is "\\Mailbox\Inbox". It returns "" when the item has no parent.
        /// </summary>
        public static string GetRdoParentFolder(this _MailItem mailItem)
        {
            using (var cc = new CComContainer())
            {
                Redemption.RDOSession session = cc.Add(Redemption.RedemptionLoader.NewRdoSession());
                session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                var mailRdo = ((Redemption.RDOMail)session.GetRDOObjectFromOutlookObject(mailItem));

                Redemption.RDOFolder2 parentFolder = null;

                try
                {
                    parentFolder = mailRdo.Parent as Redemption.RDOFolder2;
                }
                catch
                {
                    MailItemExtension.logger.Info("Can't get parent of mailitem.");
                }

                string cur = "";
                string prev = "";
                string before = "";

                while (null != parentFolder)
                {
                    before = prev;
                    prev = cur;
                    cur = parentFolder.FolderPath;
                    try
                    {
                        parentFolder = parentFolder.Parent as Redemption.RDOFolder2;
                    }
                    catch (Exception ex)
                    {
                        MailItemExtension.logger.Info(ex, "Can't get parent of folder...");
                        // A parent that throws ends the walk, and the paths gathered so far are
                        // used.
                        break; // we are probably at the root folder
                    }
                }
                return before;
            }
        }

        /// <summary>
        /// Walks up the Parent chain until it reaches a folder whose FullFolderPath has no
        /// backslash after the leading ones, which is the store root, or until the next parent is
        /// the Application. The returned folder is not released by the container.
        /// </summary>
        public static object GetRootFolder(this _MailItem mailItem)
        {
            (mailItem as MailItem).AsSafeMail();
            dynamic root = null;
            dynamic parent = null;
            using (var cc = new CComContainer())
            {
                root = mailItem.Parent;
                do
                {
                    parent = root.Parent;
                    if (parent is Application)
                    {
                        parent = null;
                        break;
                    }

                    if (parent != null)
                    {
                        cc.Add(root);
                        root = parent;
                    }

                    var child = (string)root.FullFolderPath;
                    // A path such as "\\Mailbox" has no inner backslash once the leading ones are
                    // trimmed, so it is treated as the top level.
                    if (!child.TrimStart('\\').Contains('\\'))
                        break;
                } while (parent != null);
                return root;
            }
        }

        /// <summary>
        /// Returns the path of a default folder, such as Inbox or Sent, that sits in the same store
        /// as the item's folder. Returns null when it cannot be resolved.
        /// </summary>
        private static string GetFolderPath(this _MailItem item, Redemption.rdoDefaultFolders folderType)
        {
            using (var cc = new CComContainer())
            {
                try
                {
                    return (cc.Add(item.Parent as MAPIFolder)).GetRelatedFolderPath(folderType);
                }
                catch (System.Exception e)
                {
                    MailItemExtension.logger.Warn(e, $"Cannot get folder '{folderType}'.");
                    return null;
                }
            }
        }

        public static bool IsInSentFolder(this _MailItem actionItem)
        {
            using (var cc = new CComContainer())
            {
                var parentFolder = actionItem.GetRdoParentFolder();
            	//sent folders are incorrectly identofied comparing filesystem paths..
                if (actionItem.GetFolderPath(Redemption.rdoDefaultFolders.olFolderSentMail) ==
                                parentFolder
                        )
            		return true;
            	return false;
            }
        }
        /// <summary>
        /// The order matters: composing is checked first. Then the Inbox is checked before the
        /// Outbox and Sent folders. An item in any other folder is treated as read mail.
        /// </summary>
        public static EInspectorAction GetAction(this _MailItem actionItem)
        {
            if (actionItem.IsComposing())
                return GetComposeMsgAction(actionItem);

            using (var cc = new CComContainer())
            {
                var parentFolder = actionItem.GetRdoParentFolder();
                var inBoxFolder = actionItem.GetFolderPath(Redemption.rdoDefaultFolders.olFolderInbox);
                var outBoxFolder = actionItem.GetFolderPath(Redemption.rdoDefaultFolders.olFolderOutbox);
            	var sentFolder = actionItem.GetFolderPath(Redemption.rdoDefaultFolders.olFolderSentMail);
                if (parentFolder == null)
                    return EInspectorAction.iaUnknown;
                // Both sides are folder path strings from GetRdoParentFolder and GetFolderPath,
                // and they must use the same format for this equality to hold.
                if (inBoxFolder == parentFolder)
                    return EInspectorAction.iaReadMail;
                if (outBoxFolder == parentFolder ||sentFolder == parentFolder)
                    return EInspectorAction.iaOutbox;

                return EInspectorAction.iaReadMail; // previous release hbt ver. 1,2,54 defaulted to iaReadMail if not in Inbox
            }
        }


        /// <summary>
        /// Guesses the compose action from the recipient count and whether a subject is present.
        /// One recipient means reply, more than one means reply-all, none with a subject means
        /// forward, and none with no subject means new mail. Any recipients with no subject fall
        /// through to unknown.
        /// </summary>
        private static EInspectorAction GetComposeMsgAction(_MailItem actionItem)
        {
            using (var cc = new CComContainer())
            {
                Recipients recipients = null;
                try
                {
                    recipients = cc.Add(actionItem.Recipients);
                    if (recipients == null)
                        return EInspectorAction.iaUnknown;
                    // Replies and ReplyAlls has a Subject, but New Message and Forwards doesn't (in HBT it does!? bug?)
                    if (recipients.Count == 1 && !String.IsNullOrEmpty(actionItem.Subject))
                        return EInspectorAction.iaReplayMail;
                    if (recipients.Count > 1 && !String.IsNullOrEmpty(actionItem.Subject))
                        return EInspectorAction.iaReplyAllMail;
                    if (recipients.Count == 0 && !String.IsNullOrEmpty(actionItem.Subject))
                        return EInspectorAction.iaForwardMail;
                    if (recipients.Count == 0)
                        return EInspectorAction.iaNewMail;
                    // Fall back value
                    return EInspectorAction.iaUnknown;
                }
                catch (Exception e)
                {
                    MailItemExtension.logger.Error(e);
                    return EInspectorAction.iaUnknown;
                }
            }
        }

        /// <summary>
        /// Try to change the sender account on an ITEM to the account matching the smtpAddress provided.
        /// Returns true on success, false on failure.
        /// </summary>
        /// <param name="mailItem"></param>
        /// <param name="senderEmail"></param>
        /// <returns></returns>
        public static bool ChangeSender(this _MailItem mailItem, string senderEmail)
        {
            using (var cc = new CComContainer())
            {
                var session = cc.Add(mailItem.Session);
                var accounts = cc.Add(session.Accounts);

                for (int i = 1; i <= accounts.Count; ++i)
                {
                    var account = cc.Add(accounts[i]);
                    if (string.Equals(account.SmtpAddress, senderEmail, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The account has already been added to the container, so it is released
                        // when this method leaves, even though it is now assigned to the item.
                        mailItem.SendUsingAccount = account;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if current message is already sent, using both sender and recipient EntryId (if possible)
        /// </summary>
        /// <param name="rdoMail">Mail item to check</param>
        /// <returns>True if message is already sent, false if not, null if undecisive.</returns>
        public static bool? IsSentItem(this Redemption.RDOMail rdoMail)
        {
            if (rdoMail == null)
                return null;

            // The query is deferred, so the account list is filtered afresh for each recipient.
            var kerioAccounts = COlState.accounts.Where(acc => acc.Value.subType == EOlAccountSubType.KERIO);

            // When a receiver ID exists but has no name, a recipient that matches one of the KERIO
            // accounts' source addresses marks the item as received.
            if (rdoMail.ReceivedByEntryID != "\0" && rdoMail.ReceivedByName == null)
            {
                using (var cc = new CComContainer())
                {
                    foreach (var recipient in cc.AddRange(cc.Add(rdoMail.Recipients).Cast<Redemption.RDORecipient>()))
                    {
                        // We have a recipient which corresponds to one of our accounts srcEmail.
                        // Look no more, this is a sent item.
                        if (kerioAccounts.Any(ac => ac.Value.srcEmail != null
                            && string.Equals(ac.Value.srcEmail, recipient.Address, StringComparison.CurrentCultureIgnoreCase)
                            ))
                            return false;
                    }
                }
            }

            using (var cc = new CComContainer())
            {
                string guidSender = rdoMail.SenderEntryID;
                string guidReceiver = rdoMail.ReceivedByEntryID;

                var rdoSession = cc.Add(rdoMail.Session);

                // The item is treated as incoming only when both IDs are known and point to
                // different address entries.
                if (guidSender != null && guidReceiver != null && !rdoSession.CompareEntryIDs(guidSender, guidReceiver))
                {
                    // This SEEMS to be an incoming item: The account that received the item, is different from the sender of the item
                    // Stop here: incoming item
                    return false;
                }
                // Otherwise: Assume it is a sent item, because we have no other info
                // but... Probably using CurrentUser.Address could be more precise?
                return guidSender != null;
            }
        }
        
        /// <summary>
        /// Checks if current message is already sent
        /// </summary>
        /// <param name="mailItem">Mail item to check</param>
        /// <returns>True if message is already sent, false if not, null if undecisive.</returns>
        public static bool? IsSentItem(this _MailItem mailItem) {
            if (mailItem == null) return null;

            using (var cc = new CComContainer()) {
                try {
                    Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                    session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                    var rdoMail = (Redemption.RDOMail)cc.Add(session.GetRDOObjectFromOutlookObject(mailItem));
                    return IsSentItem(rdoMail);

                } catch (Exception e) {
                    MailItemExtension.logger.Warn(e, "Cannot determine if this is a sent item due to an Outlook error. Assuming it's not.");
                return null;
            }
            }
        }

        /// <summary>
        /// Holds the GUIDs found for a secure message. PortalGuid is null when the key came only
        /// from the header.
        /// </summary>
        internal class SecureKeyInfo
        {
            public Guid? MessageGuid { get; private set; }
            public Guid? PortalGuid { get; private set; }

            public SecureKeyInfo(Guid? msgGuid, Guid? portalGuid)
            {
                MessageGuid = msgGuid;
                PortalGuid = portalGuid;
            }
        }

        /// <summary>
        /// The E2K envelope in the body takes priority. Otherwise the X-Secure-Message-Id header is
        /// parsed as a GUID, and a value that is not a GUID throws a FormatException. Returns null
        /// when neither is present.
        /// </summary>
        internal static SecureKeyInfo GetSecureKey(this Redemption.RDOMail item)
        {
            CMessageKey envelope;
            int pos;
            int len;
            Ee2mRetrievalStatus status;
            bool hasE2k = CE2mItem.FindE2K(item.GetMailItemBody(), out envelope, out pos, out len, out status);

            if(!hasE2k)
            {
                var xHeader = item.GetXHeader("X-Secure-Message-Id");
                if(xHeader != null)
                    return new SecureKeyInfo(Guid.Parse(xHeader), null);
            }

            // When FindE2K succeeds, both GUIDs are parsed from the envelope, and either one
            // failing to parse throws.
            return envelope == null
                ? null
                : new SecureKeyInfo(Guid.Parse(envelope.mailGUID), Guid.Parse(envelope.penGuid));

        }

        internal static SecureKeyInfo GetSecureKey(this _MailItem item)
        {
            CMessageKey envelope;
            int pos;
            int len;
            Ee2mRetrievalStatus status;
            bool hasE2k = CE2mItem.FindE2K(item.GetMailItemBody(), out envelope, out pos, out len, out status);

            if(!hasE2k)
            {
                var xHeader = item.GetXHeader("X-Secure-Message-Id");
                if(xHeader != null)
                    return new SecureKeyInfo(Guid.Parse(xHeader), null);
            }

            return envelope == null 
                ? null 
                : new SecureKeyInfo(Guid.Parse(envelope.mailGUID), Guid.Parse(envelope.penGuid));

        }

        //Workaround a bug in Outlook 2002 / 2003 causing a deadlock when allowing concurrent terminations
        public static void TerminateBySubject(this _MailItem item)
        {
            using (var cc = new CComContainer())
            {
                MAPIFolder folder = item.Parent as MAPIFolder;
                // Single quotes in the subject are doubled so the Restrict filter stays well
                // formed.
                var safeColl = cc.Add(folder.Items.Restrict(String.Format("[Subject] = '{0}'", item.Subject?.Replace("'", "''"))));

                if (safeColl != null)
                {
                    // Removal runs from the highest index down, so each remaining index stays
                    // valid.
                    for (int i = safeColl.Count; i > 0; --i)
                    {
                        safeColl.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Outlook 2010 actually makes the sentmail folder private to the current namespace,
        /// this work around that problem
        /// </summary>
        public static MAPIFolder GetSaveSentMessageFolder(this _MailItem item)
        {
            try
            {
                //If Redemption is able to retrieve the saved sent item folder
                //don't do anything
                return item.SaveSentMessageFolder;
            }
            catch
            {
                using (var cc = new CComContainer())
                {
                    var folder = cc.Add(item.Parent as MAPIFolder);

                    if (folder == null)
                        return null;

                    return
                        folder.
                            GetRelatedFolder(Redemption.rdoDefaultFolders.olFolderSentMail).
                            ToMapiFolder(cc.Add(item.Session));
                }
            }
        }

        /// <summary>
        /// Convert the RDO folder to a regular MAPIFolder that can be used with the 
        /// Outlook object model
        /// </summary>
        public static MAPIFolder ToMapiFolder(this Redemption.RDOFolder2 folder, NameSpace nameSpace)
        {
            // Reopens the RDO folder through the Outlook namespace by its entry ID. The store ID
            // is not passed, so the namespace has to locate the store itself.
            return nameSpace.GetFolderFromID(folder.EntryID);
        }

        /// <summary>
        /// Resend the specified message.
        /// Known Bug: The message will still have the old send date.
        /// </summary>
        public static void ResetRead(this _MailItem item)
        {
            using (var cc = new CComContainer())
            {
                Redemption.RDOSession session = cc.Add(Redemption.RedemptionLoader.NewRdoSession());
                session.MAPIOBJECT = cc.Add(item.Session).MAPIOBJECT;
                var rdoMail = ((Redemption.RDOMail)session.GetRDOObjectFromOutlookObject(item));
                rdoMail.UnRead = true;
                rdoMail.Save();
                rdoMail.Send();
            }
        }

        public static string GetReceivedByEntryId(this _MailItem mailItem)
        {
            try
            {
                using (var cc = new CComContainer())
                {
                    Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                    session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                    return ((Redemption.RDOMail)
                        cc.Add(session.GetRDOObjectFromOutlookObject(mailItem))).ReceivedByEntryID;
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        public static string GetCurrentUserEntryId(this _MailItem mailItem)
        {
            string stmpAddr;
            return mailItem.GetOwnerOfMail(out stmpAddr)?.EntryId;
        }

        /// <summary>
        /// For sent items the owner is the sender. For all other items, including undecided ones,
        /// the owner is resolved from the receiving side. ownerType is set to "sender" or
        /// "receiver" to match.
        /// </summary>
        public static ResolvedAddress GetOwnerOfMail(this _MailItem mailItem, out string ownerType)
        {
            using (var cc = new CComContainer())
            {
                // The RDOMail is registered in cc, so it is released when this method returns.
                var rdoMail = mailItem.ToRdoMail(cc);

                // if the item is a sent item, the sender is the current user
                if (rdoMail.IsSentItem() == true)
                {
                    ownerType = "sender";
                    logger.Info("MailItem is a sent item.");
                    return rdoMail.GetSenderOfMail();
                }

                // The current user is a recipient
                ownerType = "receiver";
                logger.Info("MailItem is a received item.");
                return rdoMail.GetReceiverOfMail();
            }
        }

        public static Redemption.RDOMail ToRdoMail(this _MailItem mailItem, CComContainer cc)
        {
            Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
            session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
            var rdoMail = (Redemption.RDOMail)cc.Add(session.GetRDOObjectFromOutlookObject(mailItem));
            return rdoMail;
        }

        // sender can theoretically be null.
        public static ResolvedAddress GetSenderOfMail(this Redemption.RDOMail rdoMail)
        {
            using (var cc = new CComContainer())
            {
                var sender = cc.Add(rdoMail.Sender);
                // When the sender has no SMTP address, the legacy address is resolved for the
                // running Outlook version. The EntryId is not filled in on that path.
                if (string.IsNullOrEmpty(sender.SMTPAddress))
                {
                    AddressResolver resolver = AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion);

                    return resolver.Resolve(sender.Address);
                }

                return new ResolvedAddress(sender.Address, sender.SMTPAddress, new[] { sender.Alias })
                {
                    EntryId = rdoMail.SenderEntryID,
                };
            }
        }

        // receiver can theoretically be null - I have personally never experience this, but I think it
        // can happen in pubLic folders.
        public static ResolvedAddress GetReceiverOfMail(this Redemption.RDOMail rdoMail)
        {
            using (var cc = new CComContainer())
            {
                var session = cc.Add(rdoMail.Session);

                var entryId = rdoMail.ReceivedByEntryID;
                logger.Info("ReceivedByEntryID=" + entryId + ".");

                // Find the smtp address in the recipient
                var resolvedAddress = rdoMail.FindInRecipients(session, rdoMail.ReceivedByEntryID, cc);

                if(resolvedAddress != null)
                {
                    logger.Info("Recipient found " + resolvedAddress.PrimarySmtpAddress + ".");
                    return resolvedAddress;
                }

                var nameSpace = cc.Add(AddinModule.CurrentInstance.outlookApp.GetNamespace("MAPI"));
                // This replaces the item's session variable with a new RDO session on Outlook's
                // MAPI namespace, so the account IDs and the later recipient search use the main
                // profile session. The new session is not added to cc.
                session = Redemption.RedemptionLoader.NewRdoSession();
                session.MAPIOBJECT = nameSpace.MAPIOBJECT;


                // Check if the entryId corresponds to one of our configured accounts.
                foreach(var binding in SecureAccountBinding.All)
                {
                    if(session.CompareEntryIDs(binding.OutlookAccountEntryId, entryId))
                    {
                        logger.Info($"Found a matching outlook account/binding with entryId={entryId}, SMTPAddress={binding.PortalUser} / {binding.PortalGuid} / {binding.ServiceSettings?.ServiceName}.");
                        return new ResolvedAddress(binding.PortalUser, binding.PortalUser, binding.Aliases)
                        {
                            EntryId = binding.OutlookAccountEntryId
                        };
                    }
                }

                string senderEntryId = rdoMail.SenderEntryID;

                // The current user is the sender
                var res = rdoMail.FindInRecipients(session, senderEntryId, cc);
                
                if(res != null)
                {
                    logger.Info("Sender found " + res.PrimarySmtpAddress + ".");
                    return res;
                }

                // We could not find the account with matching entryId in the recipients. 
                // Use the values provided by RDOMail
                return new ResolvedAddress(rdoMail.ReceivedByName, "", new string[] { }) { EntryId = entryId };
            
            }
        }

        /// <summary>
        /// Returns the first recipient whose entry ID matches, resolving it first if needed.
        /// Returns null when no recipient matches.
        /// </summary>
        static ResolvedAddress FindInRecipients(this Redemption.RDOMail rdoMail, Redemption.RDOSession session, string entryId, CComContainer cc)
        {
            foreach (var recipient in cc.AddRange(rdoMail.Recipients))
            {
                var currEntryId = recipient.EntryID;

                // Compare the entryId of the sender with the entryid of the account that received the mail
                if (session.CompareEntryIDs(entryId, currEntryId))
                {
                    MailItemExtension.logger.Info("CompareEntryIDs is saying " + entryId + " = " + currEntryId + ".");
                    // The current users mailbox appears in the recipient collection
                    // So we take the first matching and use that.
                    if(!recipient.Resolved)
                    {
                        logger.Info("Resolving found recipient.");
                        recipient.Resolve();
                    }

                    var address = cc.Add(recipient.AddressEntry);

                    MailItemExtension.logger.Info("Returning " + recipient.Address + ", " + recipient.SMTPAddress
                        + ", " + address.Alias);
                    return new ResolvedAddress(
                        recipient.Address,
                        recipient.SMTPAddress,
                        new[] { address.Alias })
                    {
                        EntryId = recipient.EntryID,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a boxed byte array read through MAPI into a byte array. Any other shape of
        /// value yields null.
        /// </summary>
        static byte[] GetBytes(object fieldValue)
        {
            var values = fieldValue as object[];

            if (!(fieldValue is object[]))
                return null;

            return values
                .Cast<byte>()
                .ToArray();
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("Use GetOwnerOfMail instead.", true)]
        public static string GetCurrentUserEntryId(this _MailItem mailItem, out string smtpAddress)
        {
            try
            {
                if (mailItem.IsSentItem() == true)
                {
                    // User has sent the item maybe he is listed as the sender
                    using (var cc = new CComContainer())
                    {
                        Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                        session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                        var rdoMail = ((Redemption.RDOMail) (session.GetRDOObjectFromOutlookObject(mailItem)));
                        string entryId = rdoMail.SenderEntryID;
                        smtpAddress = rdoMail.Sender.SMTPAddress;
                        return entryId;
                    }
                }
                // The current user is a recipient
                using (var cc = new CComContainer())
                {
                    Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                    session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                    var rdoMail = ((Redemption.RDOMail)(session.GetRDOObjectFromOutlookObject(mailItem)));

                    string eid = rdoMail.ReceivedByEntryID;
                    // This holds the receiver's email address, which is compared
                    // with each recipient's address without regard to case.
                    var receivedByAddress = rdoMail[Redemption.MAPITags.PR_RECEIVED_BY_EMAIL_ADDRESS];

                    if (receivedByAddress != null)
                    {
                        foreach (var recipient in cc.AddRange(rdoMail.Recipients))
                        {
                            if (String.Compare(recipient.Address, receivedByAddress as string,
                                               StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                if (!recipient.Resolved)
                                    recipient.Resolve();
                                smtpAddress = recipient.SMTPAddress;
                                return recipient.EntryID;
                            }
                        }
                    }
                    smtpAddress = null;
                    var topMatch = cc.AddRange(rdoMail.Recipients)
                        .Select(r => new { r, matchiness = EntryIdTool.CountMatchingCharactersFromStart(r.EntryID, eid) })
                        .OrderByDescending(a => a.matchiness)
                        .Select(a => new Tuple<int, Redemption.RDORecipient>(a.matchiness, a.r))
                        .FirstOrDefault();
                    // A recipient's SMTP address is used only when its entry ID shares more than
                    // 20 leading characters with the receiver's ID. The receiver ID is returned in
                    // any case.
                    if (topMatch != null &&  topMatch.Item1 > 20)
                    {
                        smtpAddress = topMatch.Item2.SMTPAddress;
                    }

                    return eid;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                smtpAddress = null;
                return null;
            }
        }

        public static string GetSenderEntryId(this _MailItem mailItem)
        {
            try
            {
                using (var cc = new CComContainer())
                {
                    Redemption.RDOSession session = Redemption.RedemptionLoader.NewRdoSession();
                    session.MAPIOBJECT = cc.Add(mailItem.Session).MAPIOBJECT;
                    return ((Redemption.RDOMail)
                        cc.Add(session.GetRDOObjectFromOutlookObject(mailItem))).SenderEntryID;
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

    }

}
