using System;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Remembers secure messages on their way to the Sent folder, so that the copy Outlook (or the
    /// add-in) files there is recognised and retrieved when it arrives. Entries live in the
    /// add-in's auto-retrieve cache, keyed by the item's Torvelia id.
    /// </summary>
    public static class SentItemsCache
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const string SentItemIdPropName = "secMsgSentItemId";

        /// <summary>
        /// A stable id for an outgoing item, kept in a text user property: the stored one, or a new
        /// GUID (32 hex digits, usable as a folder name) that is stored first. The item is not
        /// saved here; the send saves it.
        /// </summary>
        public static string GetOrSetSentItemID(_MailItem mailItem)
        {
            using (var container = new CComContainer())
            {
                var userProps = container.Add(mailItem.UserProperties, nameof(GetOrSetSentItemID));
                var userProp = container.Add(userProps[SentItemIdPropName], nameof(GetOrSetSentItemID));
                var id = userProp?.Value as string;
                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }

                id = Guid.NewGuid().ToString("N");
                if (userProp == null)
                {
                    userProp = container.Add(userProps.Add(SentItemIdPropName, OlUserPropertyType.olText, false, Type.Missing), nameof(GetOrSetSentItemID));
                }
                userProp.Value = id;
                logger.Info($"New sent item id {id}.");
                return id;
            }
        }

        /// <summary>
        /// Stores the message's state (options, attachments, account) under the item's Torvelia id
        /// and returns that id, or null when the item has none or the store fails. The reason only
        /// goes to the log.
        /// </summary>
        public static string SaveMessage(_MailItem mailItem, SecureMessageViewModel message, string reason)
        {
            try
            {
                var key = mailItem.GetTorveliaItemId();
                if (string.IsNullOrEmpty(key))
                {
                    logger.Warn($"Can't save message {message?.MessageGuid} ({reason}): the item has no id.");
                    return null;
                }

                var info = new SecureMessageDraftInfo(message.NewMessageDetails?.ParentMessageGuid ?? Guid.Empty);
                info.Extract(message);
                AddinModule.CurrentInstance.AutoRetrieveCache.Insert(key, info);
                logger.Info($"Saved message {info.MessageGuid} as sent item {key} ({reason}).");
                return key;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Can't save message {message?.MessageGuid} ({reason}).");
                return null;
            }
        }

        /// <summary>
        /// Files the entry saved under key also under alias, the id of another copy of the same
        /// message (the one the add-in creates in the Sent folder), so that copy is recognised too.
        /// </summary>
        public static void AddAlias(string alias, string key)
        {
            var cache = AddinModule.CurrentInstance.AutoRetrieveCache;
            if (cache.TryGet(key, out SecureMessageDraftInfo info))
            {
                cache.Insert(alias, info);
                logger.Info($"Sent item {alias} is an alias of {key}.");
            }
            else
            {
                logger.Warn($"No saved message under {key}; alias {alias} not added.");
            }
        }
    }
}
