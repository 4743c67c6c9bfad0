using System;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    /// <summary>
    /// Recognises the e-mail the service sends to confirm a new account's registration, so that
    /// selecting it in Outlook completes the registration.
    /// </summary>
    public static class RegistrationNotifications
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The header carrying the confirmation token; the portal and the user come from the
        /// headers the service puts on all of its e-mails.
        /// </summary>
        internal const string TokenHeader = "X-Secure-Registration-Token";
        internal const string PortalIdHeader = "X-Secure-Message-PortalId";
        internal const string PortalUserHeader = "X-Secure-Message-PortalUser";

        /// <summary>
        /// The confirmation data of the item, or null when it is not a registration confirmation:
        /// a token, a portal id that is a GUID and a user address must all be present.
        /// </summary>
        public static RegistrationConfirmationInfo FindRegistrationConfirmationKey(_MailItem mailItem)
        {
            if (mailItem == null)
            {
                return null;
            }

            var headers = mailItem.GetXHeaders(out _, TokenHeader, PortalIdHeader, PortalUserHeader);
            headers.TryGetValue(TokenHeader, out var token);
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }

            headers.TryGetValue(PortalIdHeader, out var portalId);
            headers.TryGetValue(PortalUserHeader, out var portalUser);
            if (!Guid.TryParse(portalId, out var portalGuid) || string.IsNullOrWhiteSpace(portalUser))
            {
                logger.Warn($"Registration confirmation without a usable portal ({portalId}) or user ({portalUser}).");
                return null;
            }

            logger.Info($"Item is a registration confirmation for {portalUser} on portal {portalGuid:D}.");
            return new RegistrationConfirmationInfo
            {
                PortalGuid = portalGuid,
                PortalUser = portalUser.Trim(),
                ConfirmationKey = token.Trim()
            };
        }
    }
}
