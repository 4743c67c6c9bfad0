/*
 * Rewrites inline image sources in an HTML body that use cid: references so they point to the
 * matching attachment's display name, and marks those attachments as embedded.
 */
using torvelia.Client.ToolbarUi;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public static class CidRefs
    {
        public static string FindAndReplaceCIDRefs(string sBody, SecureMessageViewModel message)
        {
            if (message == null)
                return null;
            if (message.Attachments.Count == 0)
                return sBody;

            bool recipesFound = false;
            Regex regx = new System.Text.RegularExpressions.Regex("<\\s*img [^\\>]*src\\s*=\\s*([\"\\'])(.*?)\\1");
            foreach (Match m in regx.Matches(sBody))
            {
                string match = m.Groups[2].Value;
                if (match.StartsWith("cid:"))
                {
                    foreach (var attachment in message.Attachments)
                    {
                        string attachmentName = attachment.DisplayName;
                        // This is a prefix match: a src of "cid:logo.png@abc" matches an
                        // attachment named "logo.png", and the whole src value becomes "logo.png".
                        if (match.StartsWith("cid:" + attachmentName))
                        {
                            recipesFound = true;
                            sBody = sBody.Replace(match, attachmentName);
                            attachment.IsEmbedded = true;
                        }
                    }
                }
            }
            // Returns null both for a null message and when no cid source matched an attachment,
            // but returns the body unchanged when there are no attachments.
            if (!recipesFound)
                return null;

            return sBody;
        }
    }
}
