/*
 * Copies the fields of an XHeaderRequest onto a mail as X-Secure-Message-* headers, through either
 * an Outlook MailItem or a Redemption RDOMail. Each field goes through AddHeaderIfAllowed, which
 * skips null, empty and whitespace values, so a request with only some fields set produces only
 * those headers. GUIDs are written in the hyphenated "D" format.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	public class XHeaderManager
    {
        public void SetXHeaders(MailItem mailItem, XHeaderRequest request)
        {
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-Action", request.Action?.ToString());
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-PreCreateTaskId", request.PreCreateTaskId);
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-Id", request.MessageId?.ToString("D"));
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-PortalId", request.PortalId?.ToString("D"));
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-PortalUser", request.PortalUser);
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-SyncSent", request.SyncSent);
            // A nullable boolean becomes "True" or "False". Null writes no header at all rather
            // than "False".
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-Allow-Content-Save", request.AllowSave.HasValue ? request.AllowSave.Value.ToString() : null);
            AddHeaderIfAllowed(mailItem, "X-Secure-Message-Allow-Content-Changes", request.AllowContentChanges.HasValue ? request.AllowContentChanges.Value.ToString() : null);
        }

        /// <summary>
        /// Writes the same headers in the same order as the MailItem overload, so a header added to
        /// one list has to be added to the other as well.
        /// </summary>
        public void SetXHeaders(RDOMail rdoMail, XHeaderRequest request)
        {
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-Action", request.Action?.ToString());
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-PreCreateTaskId", request.PreCreateTaskId);
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-Id", request.MessageId?.ToString("D"));
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-PortalId", request.PortalId?.ToString("D"));
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-PortalUser", request.PortalUser);
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-SyncSent", request.SyncSent);
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-Allow-Content-Save", request.AllowSave.HasValue ? request.AllowSave.Value.ToString() : null);
            AddHeaderIfAllowed(rdoMail, "X-Secure-Message-Allow-Content-Changes", request.AllowContentChanges.HasValue ? request.AllowContentChanges.Value.ToString() : null);
        }

        private void AddHeaderIfAllowed(MailItem mailItem, string headerKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                mailItem.SetXHeader(headerKey, value);
            }
        }

        private void AddHeaderIfAllowed(RDOMail rdoMail, string headerKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                SetXHeader(rdoMail, headerKey, value);
            }
        }

        private void SetXHeader(RDOMail mail, string name, string value)
        {
            // Resolves a named property tag for the header name within the property set identified
            // by this GUID, so the header becomes a named property on the message.
            var RdoSchema = mail.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", name);
            // The OR sets low-order bits of the tag returned by GetIDsFromNames. The combined tag
            // then indexes Fields to store the string value.
            RdoSchema |= 30;
            mail.Fields[RdoSchema] = value;
        }
    }
}
