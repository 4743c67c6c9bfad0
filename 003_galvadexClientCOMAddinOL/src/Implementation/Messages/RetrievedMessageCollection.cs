/*
 * Caches secure message view models for Outlook mail items, indexed by entry ID and by message
 * GUID, with a per-entry count of how many times the item was added. Each Add raises the count and
 * each Remove lowers it, and only the last Remove drops both index entries and disposes the view
 * model. A single slot also holds the message being forwarded or replied to, which Remove never
 * disposes.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	public class RetrievedMessageCollection
	{
		// use a dictionary instead of just a list so we can quickly look up by entry id
		// item2 is a counter of the number of "retrieves" for the current item, so we can avoid temporary messages failing
		private Dictionary<string, Tuple<SecureMessageViewModel, int>> messagesByEntryId = new Dictionary<string, Tuple<SecureMessageViewModel, int>>();
		private Dictionary<Guid, SecureMessageViewModel> messagesByMessageGuid = new Dictionary<Guid, SecureMessageViewModel>();
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Items without an entry ID are logged and skipped, so neither lookup can find them.
        /// </summary>
        public void Add(Microsoft.Office.Interop.Outlook._MailItem mailItem, SecureMessageViewModel message)
		{
			string entryId = mailItem.EntryID;
			if (string.IsNullOrEmpty(entryId))
			{
				logger.Error("MailItem has no entryid so can't put it in the cache.");
				return;
			}

			Tuple<SecureMessageViewModel, int> existing = null;
			// A repeat Add replaces the cached view model and raises the count, but doesn't attach
			// the mail item. For example, after two Adds of one entry ID the count is 2, so the
			// first Remove keeps the entry.
			if (messagesByEntryId.TryGetValue(entryId, out existing))
			{
                messagesByEntryId[entryId] = new Tuple<SecureMessageViewModel, int>(message, existing.Item2 + 1);
				messagesByMessageGuid[message.MessageGuid] = message;
                if (message.EntryId != entryId)
                {
                    message.EntryId = entryId;
                }
                return;
			}

			messagesByEntryId[entryId] = new Tuple<SecureMessageViewModel, int>(message, 1);
			messagesByMessageGuid[message.MessageGuid] = message;
			if (!message.HasMailItem())
			{
				message.SetMailItem(mailItem);
            }

			if (message.EntryId != entryId)
            {
                message.EntryId = entryId;
            }
        }

		public SecureMessageViewModel GetMessageByGuid(Guid guid)
		{
			SecureMessageViewModel ret = null;
			messagesByMessageGuid.TryGetValue(guid, out ret);
			return ret;
		}

		/// <summary>
		/// An uncached entry ID falls back to a scan of all live view models by EntryId; a match
		/// found that way is returned but not cached.
		/// </summary>
		public SecureMessageViewModel GetMessageByEntryId(string entryId)
		{
			if (string.IsNullOrEmpty(entryId)) { return null; }

			Tuple<SecureMessageViewModel, int> ret = null;
			if (!messagesByEntryId.TryGetValue(entryId, out ret))
			{
				var retFirst = SecureMessageViewModel.All.FirstOrDefault(vm => vm.EntryId == entryId);
				if (retFirst != null)
				{
					return retFirst;
				}
                return null;
			}
			return ret.Item1;
		}

        public SecureMessageViewModel GetMessageByEntryId(_MailItem mailItem)
        {
            if (mailItem == null) { return null; }
			var entryId = mailItem.EntryID;
            if (string.IsNullOrEmpty(entryId)) { 
				logger.Info($"MailItem with subject \"{mailItem.Subject}\" has no entry id. Not searching for SecMsgVm.");
				return null;
			}
			return GetMessageByEntryId(entryId);
        }

        SecureMessageViewModel forwardReplyItem = null;

        /// <summary>
        /// The action is pushed even if the lookup fails. The lookup tries the entry ID first, then
        /// the item's torvelia item ID against each view model's OutlookId; a miss leaves the slot
        /// null, and a later call overwrites it.
        /// </summary>
        public void MarkAsForwardReply(Microsoft.Office.Interop.Outlook._MailItem mailItem, ComposeAction action)
		{
            ComposeActionRegistry.Push(action, "Marked item as forward/reply.");
            string id = null;
            forwardReplyItem = GetMessageByEntryId(mailItem);
            if (forwardReplyItem == null)
            {
                id = mailItem.GetTorveliaItemId();
                forwardReplyItem = SecureMessageViewModel.All.FirstOrDefault(m => m.OutlookId == id);
                if (forwardReplyItem == null)
                {
                    logger.Info($"Can't find message with id {id}");
                    return;
                }
            }

            forwardReplyItem.ComposeAction = action;

            if (!forwardReplyItem.HasMailItem())
			{
				forwardReplyItem.SetMailItem(mailItem);
			}
		}

		public SecureMessageViewModel GetForwardReplyMessage()
		{
			return forwardReplyItem;
		}

		/// <summary>
		/// Empties the slot, so a second call returns null.
		/// </summary>
		public SecureMessageViewModel GetAndClearForwardReplyMessage()
		{
			var ret = forwardReplyItem;
			forwardReplyItem = null;
			return ret;
		}

        public IEnumerable<SecureMessageViewModel> All
        {
            get
            {
                // The projection is lazy, so adding or removing while enumerating makes the
                // dictionary enumerator throw.
                return messagesByEntryId.Values.Select(tup => tup.Item1);
            }
        }

        /// <summary>
        /// Unknown GUIDs and messages without an entry ID are ignored.
        /// </summary>
        internal void Remove(Guid guid)
        {
			SecureMessageViewModel message = null;
			if (messagesByMessageGuid.TryGetValue(guid, out message))
			{
				var entryId = message.EntryId;
				if (string.IsNullOrEmpty(entryId))
				{
					return;
				}

				var tup = messagesByEntryId[entryId];
				if (tup != null)
				{
					if (tup.Item2 == 1)
					{
						messagesByMessageGuid.Remove(guid);
						messagesByEntryId.Remove(entryId);
                        // The held forward/reply message leaves the indexes but isn't disposed,
                        // since GetForwardReplyMessage may still return it.
                        if (message != forwardReplyItem)
						{
							message.Dispose();
						}
					}
					else
					{
						messagesByEntryId[entryId] = new Tuple<SecureMessageViewModel, int>(message, tup.Item2 - 1);
					}
				}
			}
		}
    }
}
