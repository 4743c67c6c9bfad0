using System;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    /// <summary>
    /// The default folders (Inbox, Outbox, Sent Items, Deleted Items) of the store a folder is in,
    /// so that mail of a secondary mailbox is handled in that mailbox's own folders.
    /// </summary>
    public static class OutlookFolderExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The default folder of the kind in the folder's store, as a Redemption folder; null when
        /// the store has none. Redemption's folder kinds have Outlook's numbers.
        /// </summary>
        public static RDOFolder2 GetRelatedFolder(this MAPIFolder folder, rdoDefaultFolders folderType)
        {
            var path = folder.GetRelatedFolderPath(folderType);
            if (path == null)
            {
                return null;
            }
            using (var cc = new CComContainer())
            {
                var nameSpace = cc.Add(AddinModule.CurrentInstance.outlookApp.Session);
                var rdoSession = RedemptionLoader.NewRdoSession();
                rdoSession.MAPIOBJECT = nameSpace.MAPIOBJECT;
                return rdoSession.GetFolderFromPath(path) as RDOFolder2;
            }
        }

        /// <summary>
        /// The path ("\\mailbox\Sent Items") of the default folder of the kind in the folder's
        /// store; null when the store has none.
        /// </summary>
        public static string GetRelatedFolderPath(this MAPIFolder folder, rdoDefaultFolders folderType)
        {
            using (var cc = new CComContainer())
            {
                var store = cc.Add(folder.Store);
                var related = cc.Add(store?.GetDefaultFolder((OlDefaultFolders)(int)folderType));
                return related?.FolderPath;
            }
        }

        /// <summary>
        /// Whether the folder is the Outbox of its store. A store without an Outbox (an archive)
        /// has none, and a folder that can't be checked is taken not to be one.
        /// </summary>
        public static bool IsOutbox(this MAPIFolder folder)
        {
            try
            {
                var outbox = folder.GetRelatedFolderPath(rdoDefaultFolders.olFolderOutbox);
                return outbox != null && string.Equals(outbox, folder.FolderPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception ex)
            {
                logger.Warn(ex, "Can't tell whether the folder is an Outbox.");
                return false;
            }
        }
    }
}
