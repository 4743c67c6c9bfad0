/*
 * Deletes every attachment from an Outlook Attachments collection.
 */
using Microsoft.Office.Interop.Outlook;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class OutlookAttachmentsExtensions
    {
        public static void Clear(this Attachments attachments)
        {
            using (var holder = new CComContainer())
            {
                // The collection is copied into a list before any Delete call, so the deletes
                // don't run while the COM collection is being enumerated.
                attachments.ToList<Attachment>(holder).ForEach(att => att.Delete());
            }
        }
    }
}
