/*
 * Decides whether an opened secure message is a reply to a notification by comparing the sender
 * recorded by the service with the Outlook sender and all addresses known for it. TestMessage
 * first looks for an x-secure-message-id header; if one is found, no further check is made.
 * Otherwise TestMessage2 runs and throws MessageRetrieverException(33) when no address matches.
 * That exception reaches the caller, while any other failure is logged and ignored. For Exchange,
 * HTTP and IMAP accounts, a failed first attempt refreshes the Exchange aliases and is tried once
 * more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using Microsoft.Office.Interop.Outlook;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class ReplyToNotificationDetection
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        internal static void TestMessage(ResolvedAddress olSender, GetMessageResponse gmr, SecureMessageViewModel message, Accounts.SecureAccountBinding binding)
        {
            using (CComContainer cc = new CComContainer())
            {

                try
                {
                    var mailItem = message.GetMailItem(cc) as MailItem;

                    string torveliaId;
                    // TryGetValue leaves the id null when the cached headers lack it, so the ??
                    // falls back to reading the header from the mail item itself.
                    message.XHeaders.TryGetValue("X-Secure-Message-Id", out torveliaId);
                    torveliaId = torveliaId ?? message.GetXHeader(mailItem, "x-secure-message-id");

                    if (string.IsNullOrEmpty(torveliaId))
                    {
                        logger.Debug("x-secure-message-id header not found. Testing recipients.");
                        // Catches every exception from the first attempt, including the
                        // MessageRetrieverException for a mismatch. The retry runs only for EX,
                        // HTTP or IMAP accounts, whose alias list may be stale. For other accounts
                        // the original exception is rethrown.
                        try
                        {
                            TestMessage2(olSender, gmr, message, binding);
                        }
                        catch (System.Exception)
                        {
                            var olAccount = COlState.GetOlAccountFromEmailAddress(message.PenInfo.AccountEmailAddress);
                            if (olAccount != null &&
                                (olAccount.accType == Legacy.EOlAccountType.EX || olAccount.accType == Legacy.EOlAccountType.HTTP || olAccount.accType == Legacy.EOlAccountType.IMAP))
                            {
                                logger.Debug("Refreshing Exchange aliases.");
                                COlState.RefreshExchangeAliases();
                                logger.Debug("Testing message again.");
                                TestMessage2(olSender, gmr, message, binding);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    else
                        logger.Debug("Found x-secure-message-id header. Message is not a reply-to-notification.");

                }
                catch (MessageRetrieverException)
                {
                    // Rethrown so the caller learns that a reply to a notification was detected;
                    // without this clause the general catch below would swallow it.
                    throw;
                }
                catch (System.Exception ex)
                {
                    logger.Warn(ex, "TestMessage failed. Ignoring and continuing.");
                }
            }
        }
        /// <summary>
        /// Two outcomes: it returns normally when the sender is accepted and throws
        /// MessageRetrieverException(33) when it is not. A stored OlSenderEmail that equals the
        /// sender's primary address or an alias accepts the sender at once, with no service call.
        /// </summary>
        internal static void TestMessage2(ResolvedAddress olSender, GetMessageResponse gmr, SecureMessageViewModel message, Accounts.SecureAccountBinding binding)
        {
            string value;
            if (message.Extensions != null && message.Extensions.TryGetValue("OlSenderEmail", out value) && !string.IsNullOrEmpty(value))
            {
                // Plain == is case-sensitive here, unlike the case-insensitive comparison in
                // IsSenderEmailAddressAllowed.
                if (olSender.PrimarySmtpAddress == value || olSender.Aliases?.Any(a => a == value) == true)
                {
                    logger.Debug("Message contains OlSenderEmail. " + olSender.PrimarySmtpAddress + " == " + value + ".");
                    return;
                }
            }

            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);

            logger.Debug("Getting contacts from service.");
            // Sync blocks this thread until the contact list arrives.
            var contacts = TaskExtensions.Sync<List<Contact>>(() => session.GetContacts(System.Threading.CancellationToken.None, false));
            if (!IsSenderEmailAddressAllowed(olSender, gmr, binding, contacts))
            {
                // The contacts are fetched a second time with the flag set to true, and the sender
                // is tested again. The exception is thrown only when both contact lists fail.
                contacts = TaskExtensions.Sync<List<Contact>>(() => session.GetContacts(System.Threading.CancellationToken.None, true));
                if (!IsSenderEmailAddressAllowed(olSender, gmr, binding, contacts))
                {
                    throw new MessageRetrieverException(33);
                }
            }
        }

        private static IEnumerable<string> AllAliases(string olEmail, List<Contact> contacts)
        {
            var contact = contacts.Where(c => c.EmailAddress.Equals(olEmail, StringComparison.InvariantCultureIgnoreCase) ||
                               c.EmailAliases.Any(a => a.EmailAddress.Equals(olEmail, StringComparison.InvariantCultureIgnoreCase))).FirstOrDefault();

            if (contact == null)
            {
                yield return olEmail;
                yield break;
            }

            yield return contact.EmailAddress;
            foreach (var alias in contact.EmailAliases)
                yield return alias.EmailAddress;
        }
        private static bool IsSenderEmailAddressAllowed(ResolvedAddress olSender, GetMessageResponse gmr, Accounts.SecureAccountBinding binding, List<Contact> contacts)
        {
            // A sender on the binding's notification address list is accepted before any alias
            // comparison, by either its primary or its original address.
            if(binding.IsInNotificationEmailsList(olSender.PrimarySmtpAddress) ||
               binding.IsInNotificationEmailsList(olSender.OriginalAddress))
            {
                logger.Debug("Message is not a reply to notification.\n\nMessage is from notification email address.");
                return true;
            }

            var allOlEmailAddressesCaseInsensitive = AllAliases(olSender.PrimarySmtpAddress, contacts).ToList();

            // The original address is expanded only when it differs from the primary address; the
            // same address may still appear twice in the list, which does not change the result.
            if (olSender.PrimarySmtpAddress != olSender.OriginalAddress)
                allOlEmailAddressesCaseInsensitive.AddRange(AllAliases(olSender.OriginalAddress, contacts));

            if (olSender.Aliases?.Any() == true)
                allOlEmailAddressesCaseInsensitive.AddRange(olSender.Aliases);

            // The service-side sender is compared against every collected address, ignoring case;
            // one match is enough to accept the sender.
            if (allOlEmailAddressesCaseInsensitive.Any(ea => ((MessageSummary)gmr).Sender.Email.Equals(ea, StringComparison.InvariantCultureIgnoreCase)))
            {
                logger.Debug("Message is not a reply to notification.\n\nSender matches OL Sender/Alias.");
                return true;
            }
            // The check avoids building the joined address list when debug logging is off.
            if (logger.IsDebugEnabled)
                logger.Debug("Reply To notifcation detected.\n\nSender " + ((MessageSummary)gmr).Sender.Email + " does not match any of the following Outlook addresses:\n" + string.Join("\n", allOlEmailAddressesCaseInsensitive.ToArray()));
            
            return false;
        }

    }
}
