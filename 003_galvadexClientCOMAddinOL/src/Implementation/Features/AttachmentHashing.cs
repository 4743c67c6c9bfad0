/*
 * Computes an MD5 fingerprint for each attachment of a mail item by saving the attachment to a
 * temporary file and hashing the file's bytes. GetAttachmentHashes collects these fingerprints
 * into a set, so attachments with identical content yield a single entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Office.Interop.Outlook;


namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    class AttachmentHashing
    {
        private const string attachmentHashUserPropName = "e2AttachmentHashes";

        /// <summary>
        /// Returns an empty set when the item has no attachments. Any attachment that fails to save
        /// or hash aborts the whole call.
        /// </summary>
        public ISet<string> GetAttachmentHashes(_MailItem mailItem)
        {
            var results = new HashSet<string>();

            using (var ccontainer = new CComContainer())
            {
                foreach (var attachment in ccontainer.AddRange<Attachment>(mailItem.Attachments))
                {
                    results.Add(GetAttachmentHash(attachment));
                }
            }

            return results;
        }

        public string GetAttachmentHash(Attachment attachment)
        {
            string tempfile = null;
            try
            {
                // GetTempFileName creates an empty file, which SaveAsFile then overwrites. The
                // finally block deletes the file whether saving or hashing succeeds or throws.
                tempfile = Path.GetTempFileName();

                attachment.SaveAsFile(tempfile);

                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(tempfile))
                {
                    var checksum = md5.ComputeHash(stream);
                    // Yields the 16 digest bytes as uppercase hex pairs joined by dashes, such as
                    // "0A-1B-...".
                    return BitConverter.ToString(checksum);
                }
            }
            finally
            {
                if (tempfile != null && File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
            }
        }
    }
}
