/*
 * Shows a report-an-error dialog and, if the user submits it, sends a support report with log
 * files. ShowContactSupportDialog fills a ReportErrorVm with resource defaults, a version string
 * and a system message. It then writes the in-memory browser console and detailed logs to files
 * under AddinModule.LogPath and opens the form modally. On a true dialog result it calls
 * SendReportToSupport, which gathers account details and settings and hands log collection and
 * upload to a ProgressForm run. A thank-you message is then shown.
 */
using galvadex.Client.COMAddin.OL.Dialogs.WPF;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.ErrorReporting;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using NLog;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace galvadex.Client.COMAddin.OL.Dialogs
{
    public static class ToolbarErrors
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// All parameters are optional. A null title or button caption falls back to a resource
        /// string, and errorCode 0 means no system error is reported. The call blocks until the
        /// form closes.
        /// </summary>
        public static void ShowContactSupportDialog(string title = null, string buttonCaption = null, string content = null, int errorCode = 0, string errorTitle = null, string systemErrorDetails = null)
        {
            title = title ?? SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.Title];
            buttonCaption = buttonCaption ?? SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.WindowTitle];

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            string versionNumber = string.Format("v {0}.{1} ({2}.{3})", version.Major, version.Minor,
                version.Build, version.Revision);

            // With a non-zero errorCode, the ReportSysErrors resource is formatted with errorCode,
            // errorTitle and systemErrorDetails as arguments 0 to 2; null arguments format as
            // empty text.
            var reportErrorVm = new ReportErrorVm
            {
                ReportTitle = title,
                ActionButtonContent = buttonCaption,
                ProblemDescription = content,
                SystemMessage =
                    errorCode == 0
                        ? SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportNoSysErrors]
                        : string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportSysErrors],
                            errorCode, errorTitle, systemErrorDetails),
                Version = versionNumber
            };
            // The support command receives the view model itself, so it can read what the user
            // enters in the form.
            reportErrorVm.ContactSupportCommand = new ContactSupportCommand(reportErrorVm);
            reportErrorVm.ViewSupportInfoCommand = new ViewSupportInfoCommand();
            if (AddinModule.BrowserConsoleLog != null)
            {
                // FileMode.Create truncates any earlier browser_console.log, so the file holds
                // only the current snapshot of the in-memory log. FileShare.ReadWrite lets other
                // handles open the file meanwhile.
                using (var fs = new FileStream(Path.Combine(AddinModule.LogPath, "browser_console.log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (var writer = new StreamWriter(fs))
                    {
                        foreach (var log in AddinModule.BrowserConsoleLog.GetLogs())
                        {
                            writer.WriteLine(log);
                        }
                        writer.Close();
                    }
                }
            }
            if (AddinModule.DetailedLog != null)
            {
                // The same snapshot is taken of the detailed log into recent_verbose.log. Both
                // files are written before the form opens, whether or not the user goes on to
                // submit.
                using (var fs = new FileStream(Path.Combine(AddinModule.LogPath, "recent_verbose.log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (var writer = new StreamWriter(fs))
                    {
                        foreach (var log in AddinModule.DetailedLog.GetLogs())
                        {
                            writer.WriteLine(log);
                        }
                        writer.Close();
                    }
                }
            }

            var errorView = new ReportErrorForm();

            // Hooks the contact-support command to this form so the command can close it.
            reportErrorVm.ContactSupportCommand.ClosesForm(errorView);
                errorView.SetOwnerToMainWindow();

            errorView.DataContext = reportErrorVm;
            // ShowDialog returns bool?, and only an explicit true leads to sending the report.
            if (errorView.ShowDialog() == true)
            {
                // A failed send is only logged; the thank-you message below is shown either way.
                if (!SendReportToSupport(reportErrorVm.SystemMessage, reportErrorVm.ProblemDescription, reportErrorVm.EmailAddress))
                {
                    logger.Info("There was a problem submitting the error report");
                }
                ToolbarMessage.ShowMessage(
                    SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportAnErrorThankYouBody],
                    SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportErrorTitle],
                                                       EMail2MsgBoxType.e2mOK, null, null);
            }
        }

        /// <summary>
        /// Returns false only when an exception escapes the setup or ProgressForm.Start. The
        /// outcome of SendCPLogs inside the progress callback does not change the return value.
        /// </summary>
        private static bool SendReportToSupport(string sSystemMsg, string sUserMsg, string contactEmail)
        {
            string sPen;
            string sCPGuid;
            string sE2UK;
            string sEmail;
            string sTxId;

            try
            {
                // The wait cursor covers the setup work, and the finally block restores it on
                // every path.
                Cursor.Current = Cursors.WaitCursor;

                // The transaction id is built from the current UTC time with a literal "UTC"
                // prefix. It is also placed at the start of the report body when logs are found.
                sTxId = DateTime.UtcNow.ToString("UTCyyyyMMddhhmmss");
                // These placeholder values are sent when no account binding exists.
                sPen = "no activations yet";
                sCPGuid = CConfig.cpGUID;
                sE2UK = "no activations";
                sEmail = "no activations";

                string settings = ToolbarDiagnostics.GenerateInitialSettingsText();

                var sab = SecureAccountBinding.Default;
                    
                    

                    // When a binding exists, the service name with the portal guid, the portal
                    // user and an empty E2UK value replace the placeholders.
                    if (sab != null)
                    {
                        sPen = $"{sab.ServiceSettings?.ServiceName} <span style='color:white;'>[{sab.PortalGuid}]</span>";
                        sCPGuid = CConfig.cpGUID;
                        sE2UK = "";
                        sEmail = sab.PortalUser;
                    }

                // Logs the contact email, both messages and the current settings text before
                // anything is sent.
                logger.Info($"** Error Report called: CONTACT EMAIL: {contactEmail}, SYSTEM MESSAGE: {sSystemMsg}, USER MESSAGE: {sUserMsg}, Current Settings: {settings}");

                // Log collection and upload run inside the progress callback, and every model
                // update goes through uiAction.Invoke. Progress goes 0, 0.4, 1.0 when logs are
                // found, or 0, 1.0 when none are.
                ProgressForm.Start((isCancelled, uiAction) =>
                {
                    uiAction.Invoke(model =>
                    {
                        model.PushMessage("Preparing log files.");
                        model.Progress = 0.0;
                    });

                    // The no-logs branch is taken when preparation fails or yields zero folders.
                    // The report is then sent with null folders and a note in the body.
                    if (!CSupportServices.PrepareLogZipData(sSystemMsg + "<p>" + sUserMsg, out var logFolders) || logFolders.Count == 0)
                    {
                        CSupportServices.SendCPLogs(null, sPen, sCPGuid, sE2UK, sEmail, sTxId,
                            $"{sSystemMsg}<p/>User Contact / Message:<br/>{logFolders.Count} / {sUserMsg}<p/><b>NOTE<b/>: There were no log files found in the system!");

                        uiAction.Invoke(model =>
                        {
                            model.PushMessage("No log files found. Sending report.");
                            model.Progress = 1.0;
                        });
                    }
                    else
                    {
                        uiAction.Invoke(model =>
                        {
                            model.PushMessage("Log files processed, preparing to send.");
                            model.Progress = 0.4;
                        });
                        // The body names the transaction id and the folder count; for example, 3
                        // folders gives "most recent 3 day(s)".
                        var msg = $"<b>{sTxId}<b/><br/><b>NOTE<b/>: Log files for the most recent {logFolders.Count} day(s)";
                        // Success and failure both end at progress 1.0; only the pushed message
                        // differs.
                        if (!CSupportServices.SendCPLogs(logFolders, sPen, sCPGuid, sE2UK, sEmail, sTxId, msg))
                        {
                            uiAction.Invoke(model =>
                            {
                                model.PushMessage("Error encounter while sending report.");
                                model.Progress = 1.0;
                            });
                        }
                        else
                        {
                            uiAction.Invoke(model =>
                            {
                                model.PushMessage($"Sent log files for the most recent {logFolders.Count} day(s).");
                                model.Progress = 1.0;
                            });
                        }
                    }
                });
                return true;

            }
            catch (Exception e)
            {
                // Exceptions are logged at Info level and turned into a false result.
                logger.Info(e);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }
    }
}
