/*
 * Starts a new secure compose for sending documents for e-signature approval. It picks a binding
 * (the one given, or the first default unblocked one) and asks the user for one or more files. It
 * then creates and displays an Outlook mail item tagged with X-headers that carry a random
 * pre-create key. Next it awaits the SecureMessageViewModel that the event hook yields for that
 * key, and hands the chosen files to AddAnotherEsignatureDocumentCommand. Two stopwatches log
 * performance data: one up to the compose window being displayed, one through adding the
 * documents.
 */
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Dialogs;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Exception = System.Exception;
using MailItemExtension = galvadex.Client.COMAddin.OL.Implementation.Extensions.MailItemExtension;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    class SendDocumentForApprovalCommand : AsyncCommand
    {
        /// <summary>
        /// When null, each execution auto-selects the default account binding instead.
        /// </summary>
        private SecureAccountBinding _binding;
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public SendDocumentForApprovalCommand(SecureAccountBinding binding = null)
        {
            _binding = binding;
        }

        XHeaderManager _xHeaderManager = new XHeaderManager();

        /// <summary>
        /// Both stopwatches are fields reused across executions, which is why each run restarts
        /// them rather than starting them.
        /// </summary>
        readonly Stopwatch _documentApprovalStopwatch = new Stopwatch();
        readonly Stopwatch _documentApprovalProcessStopwatch = new Stopwatch();
        
        public override async Task OnExecuteAsync(object arg)
        {
            try
            {
                // An explicitly supplied binding is used even if it is blocked; auto-selection
                // skips blocked ones and non-default ones.
                var autoSelectBinding = _binding ?? SecureAccountBinding.All
                                                                    .FirstOrDefault(b => b.IsDefault && !b.IsBlocked);

                if (autoSelectBinding == null)
                {
                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody],
                                                SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);

                    return;
                }

                var openFileDialog = new OpenFileDialog {Multiselect = true, CheckFileExists = true, CheckPathExists = true};
                List<string> fileNames;
                // Cancelling the file dialog ends the command before any mail item or hook is
                // created.
                if ((bool) openFileDialog.ShowDialog(AddinModule.CurrentInstance.GetActiveExplorerHandle()))
                    fileNames = openFileDialog.FileNames.ToList();
                        
                else
                    return;

                if (fileNames.Any() == false)
                    return;

                _documentApprovalStopwatch.Restart();
                _documentApprovalProcessStopwatch.Restart();


                // The hook is registered under this key before the item exists, and the same key
                // travels in the X-headers as PreCreateTaskId, so the view model created for this
                // item completes the task.
                var key = Guid.NewGuid().ToString("D");
                var createTask = SecureMessagingEventHook.AddHook<SecureMessageViewModel>(key);

                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    using (var unk = new CComContainer())
                    {
                        // The new mail item is held by the COM container only for the duration of
                        // this using block.
                        var mailItem = unk.Add(AddinModule.CurrentInstance.outlookApp.CreateItem(OlItemType.olMailItem)) as MailItem;                        

                        var xHeaderRequest = new XHeaderRequest
                        {
                            Action = MessageActionEnum.Compose,
                            PreCreateTaskId = key,
                            PortalId = autoSelectBinding.PortalGuid,
                            PortalUser = autoSelectBinding.PortalUser //note: we only need that value to initially null the UserGuid - we only need PortalId for the API call
                        };

                        _xHeaderManager.SetXHeaders(mailItem, xHeaderRequest);
                            
                        // The compose action and binding key are pushed before the item is
                        // displayed.
                        ComposeActionRegistry.Push(ComposeAction.NewSecure, autoSelectBinding.GetKey());

                        MailItemExtension.ChangeSender(mailItem, autoSelectBinding.PortalUser); //hack to force HTML compose (instead of changing a setting and back, which will mess up Outlook)
                        
                        mailItem.Display();
                    }
                }); 

                // This stops once the item's Display call has returned through the runner, before
                // the view model is awaited, so the first figure excludes document handling.
                _documentApprovalStopwatch.Stop();

                FeatureSendDocumentForApprovalPerformanceDataObject perfLog = new FeatureSendDocumentForApprovalPerformanceDataObject()
                {
                    TimeTakenMs = _documentApprovalStopwatch.Elapsed.TotalMilliseconds
                };

                PerformanceLogger.Instance.LogPerformanceEventDetails(perfLog);


                // This waits until the hook delivers the view model tied to the key set above.
                var msg = await createTask;

                var addEsigCmd = new AddAnotherEsignatureDocumentCommand(msg);
                // The e-signature document section is expanded through the UI thread before the
                // files are added.
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() => msg.IsEsignatureDocsExpanded = true);
                // The selected file paths are passed as the command argument, and the second
                // stopwatch keeps running until this completes.
                await addEsigCmd.ExecuteAsync(fileNames);

                _documentApprovalProcessStopwatch.Stop();

                FeatureSendDocumentForApprovalProcessPerformanceDataObject perfLogProcess = new FeatureSendDocumentForApprovalProcessPerformanceDataObject()
                {
                    TimeTakenMs = _documentApprovalProcessStopwatch.Elapsed.TotalMilliseconds
                };

                PerformanceLogger.Instance.LogPerformanceEventDetails(perfLogProcess);
            }
            catch (Exception exc)
            {
                // Any failure, including one while awaiting the hook, is only logged, and no
                // performance record is written for that stage.
                _logger.Error(exc, "Error Processing SendDocumentForApprovalCommand");
            }
        }
    }
}
