/*
 * Mirrors edits made in an open Outlook mail item into its secure message view model.
 * PropertyChanged is the entry point: it picks an action for the Subject, To or Cc property and
 * runs that action on the UI thread against the mail item resolved from the message. The To and Cc
 * handlers diff the mail's resolved recipients against the message's stored lists and hand the
 * differences to ChangeParticipants. When ChangeParticipants refuses, they roll the mail's
 * recipients back. A static flag shared by all calls keeps a second change from being processed
 * while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using CSmtpRecipients = galvadex.Client.COMAddin.OL.COlUtils.CSmtpRecipients;
using CSmtpRecipient = galvadex.Client.COMAddin.OL.COlUtils.CSmtpRecipient;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using Exception = System.Exception;
using NLog;


namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class ExtraMailItemEvents
    {
        public static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True only while an action is being run. Any PropertyChanged call that arrives meanwhile
        /// does nothing for its property.
        /// </summary>
        private static bool blockChanges = false;

        public class RecipientsChangeEventArgs
        {
            public IList<string> AddedRecipients { get; private set; }
            public IList<string> DeletedRecipients { get; private set; }

            /// <summary>
            /// Both lists start empty rather than null, so callers can add to them directly.
            /// </summary>
            public RecipientsChangeEventArgs()
            {
                AddedRecipients = new List<string>();
                DeletedRecipients = new List<string>();
            }
        }

        /// <summary>
        /// Errors at any stage are logged and swallowed, so a failure never reaches the code
        /// raising the event.
        /// </summary>
        public static void PropertyChanged(SecureMessageViewModel message, string propertyName)
        {
            try
            {
                if (message == null)
                {
                    logger.Trace("Message is null, ignoring property change.");
                    return;
                }

                if (message?.PenInfo?.IsBasic == true)
                {
                    logger.Trace("Ignoring property change because message is basic.");
                    return;
                }

                // Changed events are not guaranteed to happen on the UI thread
                // Actions are created here so we don't have to go the UI thread just to resolve an item
                Action<_MailItem> action = null;

                // Property names other than these three leave action null, and the call ends
                // without touching the UI thread.
                switch (propertyName)
                {
                    case "Subject":
                        // Copies the mail's current subject onto the view model, whatever the
                        // previous value was.
                        action = mail =>
                        {
                            var subject = mail.Subject;
                            message.Subject = subject;
                        };

                        break;

                    case "To":
                        action = mail => ToRecipientsChanged(mail, message);
                        break;

                    case "Cc":
                        action = mail => CcRecipientsChanged(mail, message);
                        break;
                }

                if (action != null && !blockChanges)
                {
                    try
                    {
                        // Set before the UI-thread run so that a change raised while this action
                        // edits recipients, for instance by re-adding one, is skipped rather than
                        // handled again.
                        blockChanges = true;
                        // The flag is cleared in the finally below once this call returns,
                        // including when it throws.
                        AddinModule.CurrentInstance.Runner.RunAndWaitForUIThread(() =>
                        {
                            using (var ccontainer = new CComContainer())
                            {
                                try
                                {
                                    // A mail item that cannot be resolved is skipped silently.
                                    // Exceptions inside the delegate are logged here and are not
                                    // passed back to the calling thread.
                                    var mail = message.GetMailItem(ccontainer);
                                    // The property may not have actually changed the mail item, but we still need to update our secure message
                                    if (mail != null)
                                    {
                                        action(mail);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex);
                                }
                            }
                        });
                    }
                    finally
                    {
                        blockChanges = false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Ignoring error. E-Sig design may have issues.");
            }
        }

        private static string OlToRecipientType(OlMailRecipientType olType)
        {
            switch (olType)
            {
                case OlMailRecipientType.olTo: return "TO:";
                case OlMailRecipientType.olCC: return "CC:";
                case OlMailRecipientType.olBCC: return "BCC:";
                case OlMailRecipientType.olOriginator: return "FR:";
                // Any other recipient type, or an undefined value, maps to an empty string.
                default: return "";
            }
        }

        /// <summary>
        /// Removes only the first recipient whose address matches the given email, compared
        /// case-insensitively with the current culture. If none matches, the collection is left as
        /// it is.
        /// </summary>
        private static void removeByEmail(_MailItem item, string email)
        {
            using (var ccontainer = new CComContainer())
            {
                var recips = ccontainer.Add(item.Recipients, nameof(removeByEmail));
                Recipient recip = null;
                // Outlook collections are indexed from 1, so the loop runs from 1 through Count
                // inclusive.
                for (var i = 1; i <= recips.Count; i++)
                {
                    recip = ccontainer.Add(recips[i], nameof(removeByEmail));
                    if (recip.Address.Equals(email, StringComparison.CurrentCultureIgnoreCase))
                    {
                        break;
                    }

                    // Reset on each miss so that recip is non-null after the loop only when the
                    // break fired on a match.
                    recip = null;
                }

                if (recip != null)
                {
                    var index = recip.Index;
                    recips.Remove(index);
                }
            }
        }

        private static void ToRecipientsChanged(_MailItem mail, SecureMessageViewModel message)
        {
            var smtpRecips = CSmtpRecipients.ResolveRecipients(mail, true);
            var currentRecipients = smtpRecips.Recipients
                .Where(r => r.RecipientType == OlMailRecipientType.olTo)
                .ToArray();

            string[] added;
            string[] removed;

            // Without stored details there is nothing to compare against, so both arrays stay
            // empty and ChangeParticipants is called with no changes.
            if (message.NewMessageDetails == null)
            {
                added = new string[0];
                removed = new string[0];
            }
            else
            {
                added = currentRecipients
                    .Where(r => !message.NewMessageDetails.To.Any(e => e.Equals(r.Address, StringComparison.InvariantCultureIgnoreCase)))
                    .Select(r => r.Address)
                    .ToArray();

                removed = message.NewMessageDetails.To
                    .Where(e => !currentRecipients.Any(r => r.Address.Equals(e, StringComparison.InvariantCultureIgnoreCase)))
                    .ToArray();
            }

            if (added.Any())
            {
                logger.Info("Recipients added to TO: " + string.Join(",", added));
            }

            if (removed.Any())
            {
                logger.Info("Recipients removed from TO: " + string.Join(",", removed));
            }

            // When ChangeParticipants returns false, the edit is undone on the mail item. Each
            // added address is taken off it and each removed address is put back as a To
            // recipient, and the stored list is updated with the same strings.
            if (!message.ChangeParticipants(added, removed, "To"))
            {
                foreach (var add in added)
                {
                    removeByEmail(mail, add);
                    message.NewMessageDetails.To.Remove(add);
                }

                foreach (var remove in removed)
                {
                    mail.Recipients.Add(remove).Type = (int) OlMailRecipientType.olTo;
                    message.NewMessageDetails.To.Add(remove);
                }
            }
        }

        private static void CcRecipientsChanged(_MailItem mail, SecureMessageViewModel message)
        {
            var smtpRecips = CSmtpRecipients.ResolveRecipients(mail, true);
            // Same diff as the To handler, restricted to CC recipients and compared against the
            // stored Cc list.
            var currentRecipients = smtpRecips.Recipients
                .Where(r => r.RecipientType == OlMailRecipientType.olCC)
                .ToArray();

            var added =
                currentRecipients
                    .Where(r => !message.NewMessageDetails.Cc
                        .Any(e => e.Equals(r.Address, StringComparison.InvariantCultureIgnoreCase)))
                    .Select(r => r.Address)
                    .ToArray();

            var removed =
                message.NewMessageDetails.Cc
                    .Where(e => !currentRecipients.Any(r => r.Address.Equals(e, StringComparison.InvariantCultureIgnoreCase)))
                    .ToArray();

            if (added.Any())
            {
                logger.Info("Recipients added to CC: " + string.Join(",", added));
            }

            if (removed.Any())
            {
                logger.Info("Recipients removed from CC: " + string.Join(",", removed));
            }

            // A refusal rolls the mail back as in the To handler, with restored addresses given
            // the CC type.
            if (!message.ChangeParticipants(added, removed, "Cc"))
            {
                foreach (var add in added)
                {
                    removeByEmail(mail, add);
                    message.NewMessageDetails.Cc.Remove(add);
                }

                foreach (var remove in removed)
                {
                    mail.Recipients.Add(remove).Type = (int) OlMailRecipientType.olCC;
                    message.NewMessageDetails.Cc.Add(remove);
                }
            }
        }
    }
}
