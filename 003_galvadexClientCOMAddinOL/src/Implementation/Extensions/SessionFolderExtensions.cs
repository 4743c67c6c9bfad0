using System;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using SecMsg.ClientLib;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class SessionFolderExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The default folder of the kind (e.g. Sent Items) in the mailbox of the session's user:
        /// the delivery store of the Outlook account with the session's address, else the
        /// profile's default store. Null when neither has the folder. Call it on Outlook's thread,
        /// with a Redemption session logged on to Outlook's.
        /// </summary>
        public static RDOFolder2 GetFolder(this Session session, RDOSession rdoSession, rdoDefaultFolders folderType)
        {
            using (var cc = new CComContainer())
            {
                try
                {
                    var accounts = cc.Add(AddinModule.CurrentInstance.outlookApp.Session.Accounts);
                    for (var i = 1; i <= accounts.Count; i++)
                    {
                        var account = cc.Add(accounts[i]);
                        if (!string.Equals(account?.SmtpAddress, session.Email, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        var store = cc.Add(account.DeliveryStore);
                        var folder = cc.Add(store?.GetDefaultFolder((OlDefaultFolders)(int)folderType));
                        if (folder != null)
                        {
                            return rdoSession.GetFolderFromPath(folder.FolderPath) as RDOFolder2;
                        }
                    }
                    logger.Info($"No Outlook mailbox of {session.Email}; using the default store's {folderType}.");
                }
                catch (System.Exception ex)
                {
                    logger.Warn(ex, $"Can't find {folderType} of {session.Email}; using the default store's.");
                }
                return rdoSession.GetDefaultFolder(folderType) as RDOFolder2;
            }
        }
    }
}
