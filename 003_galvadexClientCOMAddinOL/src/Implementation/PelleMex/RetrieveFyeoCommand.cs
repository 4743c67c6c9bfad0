/*
 * Retrieves a secure message again using a password given as the command parameter. On failure it
 * marks the open message control as failed; on success it stores the password encrypted and
 * unlocks the Fyeo view. The retrieval runs asynchronously through a shared MessageRetriever, and
 * the continuation pushes view-model changes onto the UI thread.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.Client.COMAddin.OL.ViewModels;
using NLog;
using System;
using System.Linq;
using System.Threading;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    internal class RetrieveFyeoCommand : BasicCommand
    {
        private Logger logger = LogManager.GetCurrentClassLogger();
        private SecureMessageViewModel message;

        public RetrieveFyeoCommand(SecureMessageViewModel message)
        {
            this.message = message;
        }

        /// <summary>
        /// Static, so every instance of this command shares one retriever.
        /// </summary>
        static MessageRetriever retriever = new MessageRetriever();

        public override void OnExecute(object parameter)
        {
            // Null when the parameter is not a string.
            string passwd = parameter as string;
            // Works only while a pellemex control for this message's GUID is open. Otherwise
            // nothing happens.
            var item = AddinModule.CurrentInstance.GetAllForms()
                .Where(f => ((WpfPelleMexControl)f).MessageGuid == message.MessageGuid)
                .FirstOrDefault();
            if (item != null) {
                WpfPelleMexControl ds = (WpfPelleMexControl)item;
                using (var cont = new CComContainer()) {
                    // Only starts the retrieval; its outcome is handled in the continuation below.
                    retriever.RetrieveMessage(message, passwd, default(CancellationToken), true, true, null)
                             .ContinueWith(rmr => {
                                 // On failure the control is configured with the aggregated
                                 // exception and the state becomes FyeoFailure, leaving the
                                 // password unsaved.
                                 if (rmr.Exception != null) {
                                     logger.Error(rmr.Exception, "FYEO didn't unlock...");
                                     ds.ConfigureDS(rmr.Exception);
                                     AddinModule.CurrentInstance.Runner.RunInUIThread(() => {
                                         message.State = PelleMexState.FyeoFailure;
                                     });
                                     return;
                                 }

                                 // Stored encrypted in the message options only after a successful
                                 // retrieval, so a rejected password is not kept.
                                 message.Options.FyeoUnlockPassword = CCryptoEngine.Encrypt(passwd);
                                 // Unlocks the view model and copies its state to the other
                                 // instances MessageRetriever finds. Then it rebuilds commands for
                                 // each attachment, e-signature document and folder.
                                 AddinModule.CurrentInstance.Runner.RunInUIThread(() => {
                                     message.UnlockFyeo();
                                     MessageRetriever.UpdateOtherInstances(message,
                                         MessageRetriever.GetOtherInstances(message));

                                     foreach (var i in message.Attachments)
                                     {
                                         PelleMexVMFactory.AssignAttachmentCommands(message, i, null);
                                     }

                                     foreach (var i in message.ESignatureDocuments)
                                     {
                                         PelleMexVMFactory.AssignAttachmentCommands(message, i, null);
                                     }

                                     foreach(var i in message.Folders)
                                     {
                                         PelleMexVMFactory.AssignAttachmentCommands(message, i, null);
                                     }
                                 });
                             });
                }
            }
        }
    }
}
