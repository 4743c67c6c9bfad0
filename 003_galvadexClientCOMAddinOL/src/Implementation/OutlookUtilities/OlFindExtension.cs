/*
 * Finds the nearest earlier message of the same conversation in an item's own folder by comparing
 * ConversationIndex strings. Folder items are scanned from last to first, and a candidate must
 * share the topic and have an index contained in the item's index. The longest such index wins.
 * Items passed over go into a container disposed when the method returns; the returned item is not
 * added to it.
 */
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities
{
    public static class OlFindExtension
    {
        public static MailItem FindParentByConversationIndex(this MailItem item)
        {
            using (var cc = new CComContainer())
            {
                // Stays at int.MaxValue until a longer candidate first replaces another; then it
                // drops to 99 and loses one per replacement, so the scan ends after 100
                // replacements.
                var countToCheck = int.MaxValue;
                var conIndex = item.ConversationIndex;
                var conTopic = item.ConversationTopic;
                MailItem foundParent = null;

                if (conIndex == null || conTopic == null) return null;
                var folder = cc.Add((MAPIFolder)item.Parent);
                var allItems = cc.Add(folder.Items);
                // Outlook Items is 1-based, so indices run from Count down to 1.
                for (var x = allItems.Count; x > 0; x--)
                {
                    var mail = allItems[x] as MailItem;
                    if (mail == null) continue;
                    if (mail.ConversationTopic == conTopic && mail.ConversationIndex != conIndex &&
                        conIndex.Contains(mail.ConversationIndex))
                    {
                        if (foundParent == null)
                        {
                            foundParent = mail;
                        }
                        else if (mail.ConversationIndex.Length > foundParent.ConversationIndex.Length)
                        {
                            cc.Add(foundParent);
                            if (countToCheck > 100) countToCheck = 100;
                            foundParent = null;
                            foundParent = mail;
                            countToCheck--;
                        }
                    }
                    else
                    {
                        cc.Add(mail);
                    }

                    if (countToCheck == 0) break;
                }

                return foundParent;
            }
        }
    }
}
