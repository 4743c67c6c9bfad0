/*
 * Lets the user pick files and starts a new secure message with them attached. It resolves an
 * account binding, shows a multi-select file dialog on the UI thread, and then creates and
 * displays a mail item stamped with secure-message headers. It then waits for that item's view
 * model before passing the chosen files to AddSecureFileCommand. Errors at any step are logged,
 * and the command ends quietly.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecureMessaging.Messaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using System.Windows.Diagnostics;
using System.Diagnostics;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;


namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	public class ShareSecureFileCommand : AsyncCommand
	{
		SecureAccountBinding _binding;
		private Logger _logger = LogManager.GetCurrentClassLogger();
        private XHeaderManager _xHeaderManager = new XHeaderManager();
        readonly Stopwatch _secureFileStopwatch = new Stopwatch();
        readonly Stopwatch _secureFileProcessStopwatch = new Stopwatch();

        public ShareSecureFileCommand(SecureAccountBinding binding = null)
		{
			_binding = binding;
		}

		public async override Task OnExecuteAsync(object arg)
		{
			try
			{
				// A binding passed to the constructor is used first; otherwise the first default,
				// unblocked binding is used. If there is neither, the user is told the button is
				// disabled.
				var binding = _binding ?? SecureAccountBinding.All.FirstOrDefault(b => b.IsDefault && !b.IsBlocked);

				if (binding == null)
				{
					Dialogs.ToolbarMessage.ShowOk(
                        torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody],
                        torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);
					return;
				}

				List<string> fileNames = null;
				// The dialog runs on the UI thread with the active explorer as its owner;
				// fileNames stays null if the user cancels.
				await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
				{
                    var dlg = new Microsoft.Win32.OpenFileDialog()
                    {
                        Multiselect = true,
                        CheckFileExists = true,
                        CheckPathExists = true
                    };

                    if (dlg.ShowDialog((IntPtr)AddinModule.CurrentInstance.GetActiveExplorerHandle()))
					{
						fileNames = dlg.FileNames.ToList();
					}
				});

				// A cancelled dialog and an empty selection both end the command here.
				if (fileNames?.Any() != true)
					return;

				// The hook is registered under a fresh key before the mail item exists, and the
				// same key is written into the item's headers as PreCreateTaskId; createTask
				// yields the SecureMessageViewModel delivered to that hook.
				var createTaskKey = Guid.NewGuid().ToString("D");
                var createTask = SecureMessagingEventHook.AddHook<SecureMessageViewModel>(createTaskKey);

                await AddinModule.CurrentInstance.Runner.Run(() =>
				{
                    using (var comContainer = new CComContainer())
                    {
                        var newMailItem = comContainer.Add(AddinModule.CurrentInstance.outlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)) as Microsoft.Office.Interop.Outlook.MailItem;
                        var xHeaderRequest = new XHeaderRequest
                        {
                            Action = MessageActionEnum.NewSecure,
                            PreCreateTaskId = createTaskKey,
                            PortalId = binding.PortalGuid,
                            PortalUser = binding.PortalUser
                        };
                        _xHeaderManager.SetXHeaders(newMailItem, xHeaderRequest);
                        // The compose action, keyed by the binding, is pushed before the item is
                        // displayed.
                        ComposeActionRegistry.Push(ComposeAction.NewSecure, binding.GetKey());
                        newMailItem.ChangeSender(binding.PortalUser);
                        newMailItem.Display();
                    }
                });

				// Waits for the view model of the displayed compose item, then attaches the
				// selected files to it.
				await new AddSecureFileCommand(await createTask).ExecuteAsync(fileNames);
            }
			catch (System.Exception err)
			{
                _logger.Error(err, "Error Processing ShareSecureFileCommand");
            }
        }
    }
}
