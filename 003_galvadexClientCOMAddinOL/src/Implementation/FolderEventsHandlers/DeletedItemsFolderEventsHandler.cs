using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.FolderEventsHandlers
{
    /// <summary>
    /// Watches one Deleted Items folder. A mail registered with AddEmailToDelete (by its Torvelia
    /// item id, which survives the move) is deleted for good when it arrives there, so a send the
    /// add-in took over leaves no copy behind.
    /// </summary>
    public class DeletedItemsFolderEventsHandler : ADXOutlookItemsEvents
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly HashSet<string> itemsToDelete = new HashSet<string>();

        public DeletedItemsFolderEventsHandler(ADXAddinModule module) : base(module)
        {
        }

        public void AddEmailToDelete(string torveliaItemId)
        {
            if (string.IsNullOrEmpty(torveliaItemId))
            {
                return;
            }

            lock (itemsToDelete)
            {
                itemsToDelete.Add(torveliaItemId);
            }
        }

        public override void ProcessItemAdd(object item)
        {
            var mailItem = item as _MailItem;
            if (mailItem == null)
            {
                return;
            }

            try
            {
                var id = mailItem.GetTorveliaItemId();
                bool registered;
                lock (itemsToDelete)
                {
                    registered = id != null && itemsToDelete.Remove(id);
                }

                if (registered)
                {
                    logger.Info($"Deleting {id} from Deleted Items.");
                    mailItem.Delete();
                }
            }
            catch (System.Exception ex)
            {
                logger.Info(ex, "Cannot delete the item added to Deleted Items.");
            }
        }
    }
}
