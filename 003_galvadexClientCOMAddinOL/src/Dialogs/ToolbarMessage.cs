/*
 * Shows the add-in's About box, in-pane error and message pages, and modal message boxes, and maps
 * the user's choice onto a WinForms DialogResult. The IContentViewPage overloads push a WPF page
 * into an existing pane and block the caller on an event until a button is chosen. The static
 * ShowMessage instead opens a MessageForm modally over the active Outlook window through the
 * add-in's UI runner. Both paths share ConfigureVm, which sets button captions and visibility per
 * EMail2MsgBoxType. Each path has its own GetResult, which reads the outcome for the same type.
 */
using galvadex.Client.COMAddin.OL.Dialogs.WPF;
using galvadex.Client.COMAddin.OL.Implementation.PelleMex;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.Client.COMAddin.OL.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using NLog;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Message = torvelia.Client.ToolbarUi.Message;

namespace galvadex.Client.COMAddin.OL.Dialogs
{
    public static class ToolbarMessage
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Shows a message with the specified message and configures it to display
        ///     the About component.
        /// </summary>
        public static void ShowAbout()
        {
            // The close command is later cast to BasicCommand so its CloseRequested event can
            // close the About form.
            var closeCommand = new CloseCommand();
            var vm = new AboutViewModel
                     {
                         ProductInfo = ComposeProductInfo(COlState.toolbarVersion),
                     };

            var attributes = Assembly.GetAssembly(typeof(AddinModule)).GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

            if (attributes != null && attributes.Any())
            {
                vm.Copyright = SecMsgResources.Instance[SecMsgAddinResourceKey.ProductInfo.CopyrightInfo];
            }

            vm.CloseCommand = closeCommand;

            var aboutForm = new AboutForm();
            aboutForm.SetOwnerToActiveOutlookWindow();
            ((BasicCommand)closeCommand).CloseRequested += BasicCommand.CreateCloseHandler(aboutForm);
            aboutForm.DataContext = vm;
            // Modal: this call returns only after the About form closes.
            aboutForm.ShowDialog();
        }

        /// <summary>
        /// Shows an error message and configures it to dismiss when click once Dismiss button is clicked
        /// </summary>
        public static void ShowErrorMessage(this MessageContentPaneForm pane, string title, string msg, params object[] msgArgs)
        {
            // If formatting throws, for example a FormatException for a placeholder index beyond
            // msgArgs, the error is logged and rethrown, so no page is shown.
            var msgCompose = msg;
            try
            {
                msgCompose = string.Format(msg, msgArgs);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Formatting issue, probably too many arguments or not enough.");
                throw;
            }
            // A null caption and a null action mean the page shows no accept button.
            pane.ShowErrorMessageOk(title, msgCompose, null, null);
        }

        public static void ShowErrorMessageOk(this IContentViewPage pane, string title, string msg, string okCaption, Action okAction)
        {
            // The page is built on the UI thread through the add-in runner;
            // AddinModule.CurrentInstance is dereferenced here, so it must be set.
            AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                var errorPage = new DialogPage();
                var viewModel = new DialogViewModel
                {
                    Message = msg,
                    Title = title,
                };
                errorPage.DataContext = viewModel;
                // The accept button stays hidden unless okCaption is non-empty. The secondary and
                // tertiary buttons are always hidden, and the error header is always shown.
                viewModel.AcceptVisibility = Visibility.Collapsed;
                if (!string.IsNullOrEmpty(okCaption))
                {
                    viewModel.AcceptVisibility = Visibility.Visible;
                    viewModel.AcceptCaption = okCaption;
                    viewModel.AcceptCommand = new SimpleCommand(okAction);
                }
                viewModel.SecondaryVisibility = Visibility.Collapsed;
                viewModel.TertiaryVisibility = Visibility.Collapsed;
                viewModel.ErrorHeaderVisibility = Visibility.Visible;

                pane.Push(errorPage, false);
            });
        }

        /// <summary>
        ///     Shows a message with the specified message and config it to display
        ///     confirm button.
        /// </summary>
        public static DialogResult ShowOk(string msg, string title, params object[] msgArgs)
        {
            // Mismatched placeholders make string.Format throw here, with no catch. The title and
            // formatted body are logged before the modal OK box is shown.
            var formattedMessage = string.Format(msg, msgArgs);
            logger.Info($"Showing dialog with title: {title}\r\nbody: {formattedMessage}");
            return ShowMessage(formattedMessage, title, EMail2MsgBoxType.e2mOK, null, null);
        }
        public static DialogResult ShowOk(IContentViewPage pageDialog, string msg, string title, params object[] msgArgs)
        {
            // This is the in-pane variant: it formats the message and pushes an OK page into the
            // given pane instead of opening a form.
            var formattedMessage = string.Format(msg, msgArgs);

            return ShowMessage(pageDialog, formattedMessage, title, EMail2MsgBoxType.e2mOK);
        }

        /// <summary>
        /// Blocks the calling thread until the user picks a button on the pushed MessagePage. The
        /// custom texts override only the captions ConfigureVm set; a null keeps the default.
        /// </summary>
        public static DialogResult ShowMessage(IContentViewPage pageDialog, string sMsg, string sTitle, EMail2MsgBoxType e2MsgBoxType, string customConfirmText = null,
            string customAlternativeText = null, string customCancelText = null)
        {
            // Signalled by the page's SelectionMade handler, which also pops the page.
            var evt = new ManualResetEventSlim();
            Message vm = null;
            FrameworkElement page = null;
            // vm and page are captured by the lambda and read after the wait, so GetResult sees
            // the Message as the page left it.
            pageDialog.Invoke(() =>
            {
                vm = new Message();
                page = new MessagePage();

                ((MessagePage)page).SelectionMade += (s, e) =>
                {
                    evt.Set();
                    pageDialog.Pop(ref page);
                };
                vm.Body = sMsg;
                vm.Title = sTitle;
                ConfigureVm(e2MsgBoxType, vm);
                vm.ConfirmButtonText = customConfirmText ?? vm.ConfirmButtonText;
                vm.AlternateButtonText = customAlternativeText ?? vm.AlternateButtonText;
                vm.CancelButtonText = customCancelText ?? vm.CancelButtonText;

                page.DataContext = vm;

                pageDialog.Push(page, true);
            });

            // There is no timeout: if no selection is ever made, this waits indefinitely.
            evt.Wait();

            // The result comes from the Message flags rather than from a dialog return value.
            return GetResult(e2MsgBoxType, vm);
        }

        /// <summary>
        /// The result defaults to Cancel. It stays Cancel when the UI is not ready or when showing
        /// the form throws InvalidOperationException, which is logged as a warning. The whole
        /// dialog runs inside ProgressForm.HideAndRun.
        /// </summary>
        public static DialogResult ShowMessage(string sMsg, string sTitle, EMail2MsgBoxType e2MsgBoxType, string sLink = null, string sLinkText = null)
        {
            var result = DialogResult.Cancel;
            ProgressForm.HideAndRun(() =>
            {
                Action openDialog = () =>
                {
                    try
                    {
                        // Returns before building anything, so the caller gets Cancel.
                        if (!AddinModule.IsUiReady)
                        {
                            return;
                        }
                        var vm = new Message()
                                 {
                                     Body = sMsg,
                                     Title = sTitle,
                                     ReportAnErrorCommand = new ReportAnErrorCommand(),
                                 };
                        var view = new MessageForm();

                        view.SetOwnerToActiveOutlookWindow();
                        view.DataContext = vm;

                        // ConfigureVm runs after DataContext is set and updates the view model's
                        // properties in place.
                        ConfigureVm(e2MsgBoxType, vm);

                        // ShowDialog's bool? and the form's AlternatePressed flag feed the
                        // form-based GetResult.
                        var confirm = view.ShowDialog();
                        result = GetResult(e2MsgBoxType, confirm, view);
                    }
                    catch (InvalidOperationException e)
                    {
                        logger.Warn(e, "Can't show message due to error. Title/Message is: {0}/{1}", sTitle, sMsg);
                    }
                };

                // With an add-in instance, the dialog runs through its runner and this call waits
                // for it to finish; without one, it runs on the current thread.
                if (AddinModule.CurrentInstance != null)
                {
                    AddinModule.CurrentInstance.Runner.RunAndWait(openDialog);
                }
                else
                {
                    openDialog();
                }
            });
            return result;
        }

        /// <summary>
        /// Maps a MessageForm outcome, with a null confirmation counting as false. e2mOK always
        /// gives OK, and e2mYesNo gives Yes or No. e2mDefaultE2mConfirmation gives Cancel unless
        /// confirmed, then Ignore if the alternate button was pressed, else Yes. The other listed
        /// types give OK when confirmed and Cancel otherwise, and unlisted types give Abort.
        /// </summary>
        private static DialogResult GetResult(EMail2MsgBoxType e2MsgBoxType, bool? confirmed, MessageForm form)
        {
            switch (e2MsgBoxType)
            {
                case EMail2MsgBoxType.e2mOKCancel:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mOK:
                    return DialogResult.OK;

                case EMail2MsgBoxType.e2mSendCancel:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mAllowIMAPCancel:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mContactSupportCancel:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mContactPenAdminCancel:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mDefaultE2mConfirmation:
                    if (!(confirmed ?? false)) return DialogResult.Cancel;
                    return form.AlternatePressed ? DialogResult.Ignore : DialogResult.Yes;

                case EMail2MsgBoxType.e2mDefaultE2mAlways:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mYesNo:
                    return (confirmed ?? false) ? DialogResult.Yes : DialogResult.No;

                case EMail2MsgBoxType.e2mDismissReportError:
                    return (confirmed ?? false) ? DialogResult.OK : DialogResult.Cancel;

                default:
                    return DialogResult.Abort;
            }
        }

        /// <summary>
        /// This page-based counterpart reads the Message flags and differs only for
        /// e2mDefaultE2mConfirmation. There, an unconfirmed choice gives Ignore when IsAlternate is
        /// set and Cancel otherwise, and a confirmed one gives OK rather than Yes.
        /// </summary>
        private static DialogResult GetResult(EMail2MsgBoxType e2MsgBoxType, Message msg)
        {
            switch (e2MsgBoxType)
            {
                case EMail2MsgBoxType.e2mOKCancel:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mOK:
                    return DialogResult.OK;

                case EMail2MsgBoxType.e2mSendCancel:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mAllowIMAPCancel:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mContactSupportCancel:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mContactPenAdminCancel:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mDefaultE2mConfirmation:
                    if (!msg.IsConfirmed)
                        return (msg.IsAlternate ? DialogResult.Ignore : DialogResult.Cancel);
                    return DialogResult.OK;

                case EMail2MsgBoxType.e2mDefaultE2mAlways:
                    return (msg.IsConfirmed) ? DialogResult.OK : DialogResult.Cancel;

                case EMail2MsgBoxType.e2mYesNo:
                    return (msg.IsConfirmed) ? DialogResult.Yes : DialogResult.No;

                case EMail2MsgBoxType.e2mDismissReportError:
                    return msg.IsConfirmed ? DialogResult.OK : DialogResult.Cancel;

                default:
                    return DialogResult.Abort;
            }
        }

        /// <summary>
        /// Resets cancel to visible with the localized Cancel caption and sets the version line,
        /// then sets the confirm caption per type. e2mOK and e2mDismissReportError hide cancel,
        /// e2mDefaultE2mConfirmation also shows the alternate button, and e2mYesNo renames cancel.
        /// Returns true only for unlisted types, which get no confirm caption.
        /// </summary>
        private static bool ConfigureVm(EMail2MsgBoxType e2MsgBoxType, Message vm)
        {
            var overridesModalResult = false;

            vm.IsCancelVisible = true;
            vm.CancelButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Cancel];
            // The version line uses the executing assembly's version, while ShowAbout uses
            // COlState.toolbarVersion.
            vm.Version = ComposeProductInfo(Assembly.GetExecutingAssembly().GetName().Version);

            switch (e2MsgBoxType)
                    {
                case EMail2MsgBoxType.e2mOKCancel:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Ok];
                    break;

                case EMail2MsgBoxType.e2mOK:
                    vm.IsCancelVisible = false;
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Ok];
                    break;

                case EMail2MsgBoxType.e2mSendCancel:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.BtnSendAnyway];
                    break;

                case EMail2MsgBoxType.e2mAllowIMAPCancel:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.BtnIMAP];
                    break;

                case EMail2MsgBoxType.e2mContactSupportCancel:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.WindowTitle];
                    break;

                case EMail2MsgBoxType.e2mContactPenAdminCancel:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.ContactSupport.ContactAdministrator];
                    break;

                case EMail2MsgBoxType.e2mDefaultE2mConfirmation:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.DefaultSecureSendSecure];
                            vm.AlternateButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.DefaultSecureSendBasic];
                    vm.IsAlternateVisible = true;
                            break;

                case EMail2MsgBoxType.e2mDefaultE2mAlways:
                            vm.IsCancelVisible = true;
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.DefaultSecureSendSecure];
                            break;

                case EMail2MsgBoxType.e2mYesNo:
                            vm.ConfirmButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Confirm];
                            vm.CancelButtonText = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Deny];
                    break;

                case EMail2MsgBoxType.e2mDismissReportError:
                    // This caption is a literal string, not a resource string.
                    vm.ConfirmButtonText = "Dismiss";
                    vm.IsErrorVisible = true;
                    vm.IsCancelVisible = false;
                    break;

                default:
                    overridesModalResult = true;
                    break;
            }

            return overridesModalResult;
        }

        private static string ComposeProductInfo(Version addinVersion)
        {
            var pluginVersion = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ProductInfo.Version] ?? "", addinVersion.ToString(4));
            var addinName = SecMsgResources.Instance[SecMsgAddinResourceKey.ProductInfo.AddinName];
            var productInfo = $"<b>{addinName}</b> ({pluginVersion})";
            return productInfo;
        }

    }
}
