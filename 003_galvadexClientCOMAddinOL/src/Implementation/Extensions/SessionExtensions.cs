/*
 * Session and session-manager helpers that build a one-off messaging client from raw credentials,
 * find the session for an account binding, compose a portal display name, and read activation
 * records. They also keep per-message notification info in each session's store. Reads go through
 * GetNotificationByMessageGuid, which moves an entry stored under the session's activation GUID
 * onto a key whose activation GUID is empty. As a result, SetNotificationText and the manager-wide
 * search both end up using that single key.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.Reading;
using galvadex.Client.COMAddin.OL.Legacy;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class SessionExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The binding is built from the arguments rather than found among stored accounts. new Uri
        /// throws when baseUrl is null or not an absolute URI.
        /// </summary>
        public static SecureMessagingClient GetTempClient(this SessionManager sm, string baseUrl, string user, Guid portalGuid, string authToken, string sessionToken)
        {
            var binding = new SecureAccountBinding
            {
                PortalGuid = portalGuid,
                PortalUser = user,
                BaseUrl = baseUrl,
                AuthToken = authToken,
                SessionToken = sessionToken
            };

            return new SecureMessagingClient(new Uri(binding.BaseUrl), binding, sm.AppName, sm.AppVersion, null);
        }

        public static Session GetSessionFromBinding(this SessionManager manager, IAccountBinding binding)
        {
            // SecureAccountBinding.Finder turns the interface binding into the form that the
            // manager's own overload accepts.
            return manager.GetSessionFromBinding(SecureAccountBinding.Finder(binding));
        }

        public static async Task<string> GetPortalDisplayName(this Session session, bool useEmailAddress)
        {
            string portalName = string.Empty;
            // A null session yields the UnknownPlatform text. A failed lookup, a null response or
            // an empty service name falls through to UnknownPlatformName below.
            if (session == null)
            {
                portalName = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UnknownPlatform];
            }
            else
            {
                try
                {
                    var response = await SecMsg.ClientLib.DirectoryClient.Instance.GetPortalInformation(session.PortalGuid, System.Threading.CancellationToken.None, false);
                    if (response != null)
                    {
                        portalName = response.Item2.ServiceName;
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex);
                    portalName = null;
                }
            }
            if (string.IsNullOrEmpty(portalName))
            {
                logger.Info("Returning Unknown secure messaging platform name");
                return SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UnknownPlatformName];
            }

            string result = portalName;

            if (session != null)
            {
                if (useEmailAddress)
                {
                    result += " [" + session.Email + "]";
                }

                // The account must match both the session's email and its portal GUID. With no
                // match, neither the blocked marker nor the default marker is added.
                var account = SecureAccountBinding.All.FirstOrDefault(b => b.PortalUser == session.Email && b.PortalGuid == session.PortalGuid);
                if (account != null && account.IsBlocked)
                {
                    result += " (" + SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Blocked] + ")";
                }

                // The default marker appears only when more than one account is available, and it
                // is appended with no separator. For example, "Portal" with email shown, for a
                // blocked default account among two available ones, gives "Portal [email] (blocked
                // text)" followed by the default text.
                if (SecureAccountBinding.Available.Count() > 1)
                {
                    if (account?.IsDefault == true)
                    {
                        result += SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.DefaultText];
                    }
                }

            }
            return result;

        }

        public static EMail2ActStatus GetActivationStatus(this Session session)
        {
            var activationguid = session.ActivationGuid;

            var activation = CConfig.GetActivationByGUID(activationguid.ToString());
            // When no activation record exists for the session's activation GUID, the status is
            // reported as pending registration instead of null.
            if (activation == null)
            {
                return EMail2ActStatus.e2asPendingRegistration;
            }

            return activation.status;
        }

        public static CActivation GetActivation(this Session session)
        {
            return CConfig.GetActivationByGUID(session.ActivationGuid.ToString());
        }

        public static bool TryGetNotificationByMessageGuid(this Session s, Guid mg, out ReadingMessageInfo info)
        {
            info = GetNotificationByMessageGuid(s, mg);
            return info != null;
        }

        public static ReadingMessageInfo GetNotificationByMessageGuid(this Session s, Guid mg)
        {
            // A message may be stored under two keys: one carrying this session's activation GUID
            // and one carrying Guid.Empty.
            var key = ReadingMessageKey.New(mg, s.ActivationGuid);
            var keyEmpty = ReadingMessageKey.New(mg, Guid.Empty);
            ReadingMessageInfo info = null;

            // The empty key is checked first because migrated entries land there and
            // SetNotificationText writes there.
            if (s.TryGet<ReadingMessageKey, ReadingMessageInfo>(keyEmpty, out info))
            {
                return info;
            }

            if (s.TryGet<ReadingMessageKey, ReadingMessageInfo>(key, out info))
            {
                // Store runs before Remove, so the entry exists under at least one key throughout;
                // later calls then return from the first branch.
                s.Store<ReadingMessageKey, ReadingMessageInfo>(keyEmpty, info);
                s.Remove<ReadingMessageKey, ReadingMessageInfo>(key);
                return info;
            }

            return null;
        }

        public static void SetNotificationText(this Session s, Guid mg, string text, NotificationFormat format, IEnumerable<MessageParticipant> participants = null)
        {
            var info = GetNotificationByMessageGuid(s, mg);
            var keyEmpty = ReadingMessageKey.New(mg, Guid.Empty);
            // Stored text and format win over the arguments: with "A" already stored, passing "B"
            // keeps "A". The entry is a new object, so participants come only from this call's
            // argument.
            info = new ReadingMessageInfo { NotificationFormat = info?.NotificationFormat ?? format, NotificationText = info?.NotificationText ?? text };
            if (participants != null)
            {
                info.Participants = participants.ToList();
            }
            s.Store<ReadingMessageKey, ReadingMessageInfo>(keyEmpty, info);
        }

        public static ReadingMessageInfo GetNotificationByMessageGuid(this SecMsg.ClientLib.SessionManager sessions, Guid? messageGuid)
        {
            // Sessions are checked in order and the first one holding the message wins. Each check
            // may move that session's entry to the empty key.
            if (messageGuid == null) return null;

            var mg = messageGuid.Value;

            foreach (var session in sessions.Sessions)
            {
                var info = session.GetNotificationByMessageGuid(mg);
                if (info != null)
                {
                    return info;
                }
            }

            return null;
        }
    }
}
