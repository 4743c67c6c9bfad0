/*
 * Decides whether the add-in should be updated before a secure message is shown. When it should,
 * it puts an update dialog into the message's content pane and waits for the user's answer. The
 * message-level CheckForUpdates first asks CheckIfUpdatesNeeded for an UpdateCheckInfo, built from
 * the binding's cached service settings or, failing those, from a GetServiceSettings call, and
 * only calls RunUpdates when the action is not None. The dialog's buttons call the two-flag
 * CheckForUpdates overload, which either runs the MSI update routine or does a ClickOnce manifest
 * check and starts the update on a background task. The binding's LastUpdatePrompt, saved through
 * SecureAccountBinding.Save, suppresses repeat checks, and COlState.updateNotificationInProgress
 * guards the ClickOnce path against re-entry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using torvelia.Client.ToolbarUi.ViewModels;

namespace galvadex.Client.COMAddin.OL.Implementation.Update
{
    public static class UpdateCheck
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This works in calendar days, unlike the rolling 24 hours in CheckIfUpdatesNeeded: a
        /// prompt recorded at 23:00 yesterday makes this return true at 00:30 today.
        /// </summary>
        public static bool PromptRequired(SecureAccountBinding binding)
        {
            // With no recorded prompt this returns true. It returns false while the stored prompt
            // date is today or in the future.
            var lastUpdatePrompt = binding.LastUpdatePrompt ?? DateTime.MinValue;
            return lastUpdatePrompt < DateTime.Today;
        }

        /// <summary>
        /// Compares dotted numeric versions part by part and returns -1, 0 or 1; for "1.2.3"
        /// against "1.10.0" the second parts give 2 &lt; 10, so the result is -1. Any case it can't
        /// decide counts as equal: a null or empty side, a different number of parts ("1.2" against
        /// "1.2.0"), or a part that int.Parse rejects. Callers only act on a result below zero, so
        /// an undecidable comparison never leads to an update prompt.
        /// </summary>
        private static int CompareVersions(string v1, string v2)
        {
            if (string.IsNullOrEmpty(v2) || string.IsNullOrEmpty(v1)) return 0;
            try
            {
                int[] v1Numbers = v1.Split(new[] { '.' }).Select(v => int.Parse(v)).ToArray();
                int[] v2Numbers = v2.Split(new[] { '.' }).Select(v => int.Parse(v)).ToArray();
                if (v1Numbers.Length == v2Numbers.Length)
                {
                    for (int idx = 0; idx < v1Numbers.Length; ++idx)
                    {
                        if (v1Numbers[idx] < v2Numbers[idx])
                            return -1;
                        if (v1Numbers[idx] > v2Numbers[idx])
                            return 1;
                    }
                    return 0;
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged and fall through to the final return 0.
                logger.Warn(e, "Can't parse version.");
            }
            return 0;
        }

        /// <summary>
        /// Returns true when no update is needed. Otherwise it returns whatever RunUpdates returns,
        /// which is true only when a dialog button completed the wait with true and the message
        /// token wasn't cancelled.
        /// </summary>
        public static async Task<bool> CheckForUpdates(SecureMessageViewModel message, SecureAccountBinding binding, SecureMessagingClient client, CancellationToken token)
        {
            var updateCheckInfo = await CheckIfUpdatesNeeded(binding, client, token);
            if (updateCheckInfo.Action == UpdateAction.None)
                return true;
            return await RunUpdates(message, updateCheckInfo);
        }

        /// <summary>
        /// The order of checks matters: the 24-hour suppression comes first, a required version
        /// wins over a suggested one, and a suggested version is only offered when isMsi is false.
        /// Errors while fetching settings are logged and reported as UpdateAction.None, so message
        /// display goes on.
        /// </summary>
        private static async Task<UpdateCheckInfo> CheckIfUpdatesNeeded(SecureAccountBinding binding, SecureMessagingClient client, CancellationToken token)
        {
            logger.Info("Checking if updates are needed.");
            string currentVersion = null;
            string requiredVersion = null;
            // This is the running add-in's version, compared below against the versions the
            // service reports.
            string ourVersion = COlState.toolbarVersionStr;

            //
            // We've recently done the same check so don't annoy the user with it next time they open a message
            //
            var last = binding.LastUpdatePrompt;
            bool isMsi = COlState.isClickTwiceDeployed;
            // Rolling window: with a prompt saved at 09:00 yesterday, a check at 08:00 today (23
            // hours later) returns None, while one at 09:30 goes on.
            if (last.HasValue && (DateTime.Now.Subtract(last.Value) < TimeSpan.FromDays(1)))
                return new UpdateCheckInfo(UpdateAction.None, "", isMsi);

            //
            // Firstly from the service settings.
            //
            var settingsResp = binding.ServiceSettings;
            if (settingsResp != null)
            {
                currentVersion = settingsResp.CurrentToolbarVersion;
                requiredVersion = settingsResp.RequiredToolbarVersion;
            }
            //
            // If we don't have the versions then check if updates need to be run using the service.
            //
            if (currentVersion == null)
            {
                // Only a null currentVersion leads here, so cached settings whose
                // CurrentToolbarVersion is null are also refetched. The fetched values then
                // replace both versions, requiredVersion included.
                try
                {
                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                    // The client passed in is used when present; otherwise one is obtained from
                    // the session that belongs to this binding.
                    client ??= await session.GetClient(true);
                    var serviceSettings = await client.ExecuteTaskAsync(new GetServiceSettings(), RestSharp.Method.GET, cancellationToken: token);
                    // A null result or response leaves both versions null, so the rest of the
                    // method returns None.
                    settingsResp = serviceSettings?.Response;
                    currentVersion = settingsResp?.CurrentToolbarVersion;
                    requiredVersion = settingsResp?.RequiredToolbarVersion;
                }
                catch (Exception e)
                {
                    logger.Info(e, "Can't check for updates right now due to error.");
                    return new UpdateCheckInfo(UpdateAction.None, "", isMsi);
                }
            }

            //
            // If there is a required version settings and the current version is older than the required
            // then just prompt and run the update with no suppression.
            //
            if (!string.IsNullOrEmpty(requiredVersion) && CompareVersions(ourVersion, requiredVersion) < 0)
                    return new UpdateCheckInfo(UpdateAction.Require, requiredVersion, isMsi);

            //
            // If we are deployed with an MSI then we don't need to run any further checks here.
            //
            if (!isMsi)
            {
                //
                // If there is a suggested version and the current version is older than the suggested
                // then just prompt and run the update with prompt suppression.
                //
                if (!string.IsNullOrEmpty(currentVersion) && CompareVersions(ourVersion, currentVersion) < 0)
                    return new UpdateCheckInfo(UpdateAction.Suggest, currentVersion, isMsi);
            }

            // Reached when both versions are missing, when the add-in is at or above them, or when
            // only a suggested version exists and isMsi is true; None always goes with an empty
            // version string.
            return new UpdateCheckInfo(UpdateAction.None, "", isMsi);
        }

        /// <summary>
        /// Switches the message to CheckUpdates and pushes a DialogPage onto the active content
        /// pane, or onto the pane found for this message. It then waits until a button completes
        /// confirmEvt or the message token is cancelled. For a required update with IsMsi set no
        /// button is visible, so only cancellation ends the wait. Returns false when no pane is
        /// found, when the token is cancelled, or when the required-update attempt returned false.
        /// </summary>
        private static async Task<bool> RunUpdates(SecureMessageViewModel message, UpdateCheckInfo uci)
        {
            IContentViewPage contentPane = null;
            FrameworkElement page = null;
            // Holds the state from before the prompt, so it can be restored when the user's choice
            // completes with true.
            PelleMexState initialState = PelleMexState.None;
            // The button commands complete this with true or false, which carries the user's
            // decision back to the waiting code below.
            var confirmEvt = new TaskCompletionSource<bool>();
            //
            // Show the prompt.
            //
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                initialState = message.State;
                message.State = PelleMexState.CheckUpdates;
                // The pane may be null when this message isn't in the active pane, which leads to
                // the fallback lookup.
                contentPane = MessageContentPaneForm.ActiveContentPane();
            });

            //
            // Fallback to using the non-active pane for non-ready messages.
            //
            if (null == contentPane)
            {
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    contentPane = AddinModule.FindContentPane(message);
                });
            }

            if (contentPane != null)
            {
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    var dvm = new DialogViewModel();
                    var rm = SecMsgResources.Instance;
                    page = new DialogPage { DataContext = dvm };
                    // The page is pushed before its view model is filled in; since its DataContext
                    // is dvm, the properties set below appear in the pushed page.
                    contentPane.Push(page);
                    try
                    {
                        if (uci.Action == UpdateAction.Require)
                        {
                            if (uci.IsMsi)
                            {
                                dvm.Title = rm[SecMsgAddinResourceKey.CheckForUpdates.RequiredUpdateMsi.Title];
                                dvm.Message = string.Format(rm["*" + SecMsgAddinResourceKey.CheckForUpdates.RequiredUpdateMsi.Body], uci.UpdateVersion);
                                dvm.AcceptVisibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                dvm.Title = rm[SecMsgAddinResourceKey.CheckForUpdates.RequiredUpdate.Title];
                                dvm.Message = string.Format(rm["*" + SecMsgAddinResourceKey.CheckForUpdates.RequiredUpdate.Body], uci.UpdateVersion);
                                dvm.AcceptVisibility = System.Windows.Visibility.Visible;
                                dvm.AcceptCaption = rm[SecMsgAddinResourceKey.CheckForUpdates.RequiredUpdate.Confirm];
                                dvm.IsAcceptDefault = true;
                                // Forces a mandatory update. Only when that call returns true is
                                // the prompt time saved and the wait completed with true, so the
                                // message goes back to initialState. On false a denial dialog is
                                // shown and the wait completes with false, which leaves the
                                // message in CheckUpdates.
                                dvm.AcceptCommand = new SimpleCommand(() =>
                                {
                                    if (CheckForUpdates(bForceMandatoryUpdate: true, bDisplayWarningOnErr: true))
                                    {
                                        message.Binding.LastUpdatePrompt = DateTime.Now;
                                        SecureAccountBinding.Save();
                                        confirmEvt.SetResult(true);
                                    }
                                    else
                                    {
                                        ShowRequiredDenied(contentPane, message.Token);
                                        confirmEvt.SetResult(false);
                                    }
                                });
                            }

                            // A required update offers no secondary (decline) button.
                            dvm.SecondaryVisibility = System.Windows.Visibility.Collapsed;
                        }
                        else if (uci.Action == UpdateAction.Suggest)
                        {
                            dvm.Title = rm[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Title];
                            dvm.Message = string.Format(rm["*" + SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Body], uci.UpdateVersion);
                            dvm.AcceptVisibility = System.Windows.Visibility.Visible;
                            dvm.AcceptCaption = rm[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Confirm];
                            dvm.IsAcceptDefault = true;

                            dvm.SecondaryVisibility = System.Windows.Visibility.Visible;
                            dvm.SecondaryCaption = rm[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Deny];
                            // Accepting starts a non-forced update and ignores its result. Both
                            // this and the decline command save the prompt time and complete with
                            // true, so the message is shown again and any check within the next 24
                            // hours is skipped.
                            dvm.AcceptCommand = new SimpleCommand(() =>
                            {
                                CheckForUpdates(bForceMandatoryUpdate: false, bDisplayWarningOnErr: true);
                                message.Binding.LastUpdatePrompt = DateTime.Now;
                                SecureAccountBinding.Save();
                                confirmEvt.SetResult(true);
                            });
                            dvm.SecondaryCommand = new SimpleCommand(() =>
                            {
                                ShowSuggestedDenied(contentPane, message.Token);
                                message.Binding.LastUpdatePrompt = DateTime.Now;
                                SecureAccountBinding.Save();
                                confirmEvt.SetResult(true);
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Removes the half-built page from the pane before the cancellation
                        // propagates out of Runner.Run.
                        contentPane.Pop(ref page);
                        throw;
                    }
                });

                // Task.WhenAny finishes as soon as either task finishes and doesn't throw for the
                // one that ended it, so the token is checked directly afterwards.
                await Task.WhenAny(confirmEvt.Task, message.Token.AsTask());

                // The page is popped on every path past the wait. The state is only restored when
                // the token isn't cancelled and the result is true, and because the token check
                // comes first, confirmEvt.Task.Result isn't read when cancellation ended the wait.
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    //
                    // Show the previous messages regardless of the result.
                    //
                    contentPane.Pop(ref page);
                    //
                    // If we were updated then show the message again otherwise just show the 
                    // update prompt the same way it was and let the user decide.
                    // 
                    if (!message.Token.IsCancellationRequested && confirmEvt.Task.Result)
                        message.State = initialState;
                });

                //
                // Was the message wizard canceled?
                //
                if (message.Token.IsCancellationRequested)
                    return false;

                //
                // Did we run the update?
                // 
                return confirmEvt.Task.Result;
            }
            // No content pane was found for the message, so nothing was shown and the update
            // counts as not done.
            return false;
        }

        /// <summary>
        /// Informational dialog after a declined suggestion; its single button runs the closeAction
        /// supplied by ShowDialog.
        /// </summary>
        private static void ShowSuggestedDenied(IContentViewPage contentPane, CancellationToken token)
        {
            contentPane.ShowDialog((dvm, closeAction) =>
            {
                var rm = SecMsgResources.Instance;
                dvm.Title = rm[SecMsgAddinResourceKey.CheckForUpdates.UpdateDenied.Title];
                dvm.Message = rm["*" + SecMsgAddinResourceKey.CheckForUpdates.UpdateDenied.Body];
                dvm.AcceptVisibility = System.Windows.Visibility.Visible;
                dvm.AcceptCaption = rm[SecMsgAddinResourceKey.CheckForUpdates.UpdateDenied.Confirm];
                dvm.AcceptCommand = new SimpleCommand(closeAction);
            }, token);
        }

        /// <summary>
        /// Dialog shown after a failed mandatory update. Its accept button is hidden and no command
        /// is set, so the dialog offers no button of its own.
        /// </summary>
        private static void ShowRequiredDenied(IContentViewPage contentPane, CancellationToken token)
        {
            contentPane.ShowDialog((dvm, closeAction) =>
            {
                var rm = SecMsgResources.Instance;
                dvm.Title = rm[SecMsgAddinResourceKey.CheckForUpdates.MandatoryUpdateDenied.Title];
                dvm.Message = rm["*" + SecMsgAddinResourceKey.CheckForUpdates.MandatoryUpdateDenied.Body];
                dvm.AcceptVisibility = Visibility.Collapsed;
            }, token);
        }

        /// <summary>
        /// Returns true when the check counts as handled and false when it could not run. The
        /// branch order is: isClickTwiceDeployed runs the MSI routine and returns true; not
        /// isClickOnceDeployed returns false; a check already in progress returns false. In
        /// RunUpdates a false result means the required update failed and the denial dialog is
        /// shown.
        /// </summary>
        public static bool CheckForUpdates(bool bForceMandatoryUpdate, bool bDisplayWarningOnErr)
        {
            if (COlState.isClickTwiceDeployed)
            {
                CheckForMsiUpdates(bDisplayWarningOnErr);
                return true;
            }

            if (!COlState.isClickOnceDeployed)
            {
                logger.Info($"{nameof(CheckForUpdates)} :: Called but plug-in deployed using MSI");
                return false;
            }

            if (COlState.updateNotificationInProgress)
            {
                logger.Info($"{nameof(CheckForUpdates)} :: Already checking for updates. Do not enter here again");
                return false;
            }

            // The flag is set before any work, so a second call while this one runs returns false.
            // The no-published-version and up-to-date paths clear it. The update path leaves it
            // set after starting the background task, so later calls also return false.
            COlState.updateNotificationInProgress = true;
            try
            {
                // The wait cursor covers the manifest check, which is called synchronously; the
                // finally block resets the cursor on every path from here on.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                bool bUpdate = false;
                ManifestInfo mInfo = new ManifestInfo(null).CheckForUpdates();
                if (mInfo.PublishedVersion is null)
                {
                    // The not-available message appears only when bDisplayWarningOnErr is set; the
                    // result is true either way.
                    if (bDisplayWarningOnErr)
                        COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UiHandlerE2CasNotAvailErr]);

                    // clear this before returning so it is possible to come back in
                    COlState.updateNotificationInProgress = false;

                    // can happen bcos of internet connectivity issues
                    logger.Info("No published versions.");

                    return true; // do not want the user to be stuck .. next time when user comes the code will check again
                }

                bUpdate = mInfo.IsNewVersionPublished;
                if (bUpdate)
                {
                    Version newPublishedVersion = mInfo.PublishedVersion;
                    logger.Info($"New version available: {newPublishedVersion}");
                    // The update runs on a thread-pool task that isn't awaited, so this method
                    // returns true before the update finishes, and exceptions from it are only
                    // logged.
                    Task.Run(() =>
                    {
                        try
                        {
                            logger.Info("Starting ClickOnce update.");
                            DoClickOnceUpdate();
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                        }
                    });
                }
                else
                {
                    logger.Info("Add-in is up to date.");
                    if (bDisplayWarningOnErr)
                        COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);

                    // clear this before returning so it is possible to come back in
                    COlState.updateNotificationInProgress = false;

                    logger.Info("No updates available.");
                    return true;
                }
                // Only reached on the update path, where bUpdate is true.
                return bUpdate;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Hands the ClickOnce update to the add-in module held in COlState.
        /// </summary>
        private static void DoClickOnceUpdate()
        {
            COlState.adxModule.CheckForUpdates();
        }

        /// <summary>
        /// Returns silently unless the add-in is network-deployed by MSI. When auto-update is
        /// disabled or no version comes back (null or empty), the NoUpdates message appears if
        /// displayWarningOnErr is set. Otherwise the user is asked Yes/No, and only Yes launches
        /// the update for the reported version. The caller returns true whatever happens here.
        /// </summary>
        private static void CheckForMsiUpdates(bool displayWarningOnErr)
        {
            if (!COlState.adxModule.IsMSINetworkDeployed())
                return;

            if (!COlState.adxModule.IsMSIAutoUpdateEnabled())
            {
                if (displayWarningOnErr)
                    COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);
                return;
            }

            string latestMSIVersion = COlState.adxModule.CheckForMSIUpdates();
            if (string.IsNullOrEmpty(latestMSIVersion))
            {
                if (displayWarningOnErr)
                    COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);
                return;
            }
            if (COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.UpdateQuestion],
                SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Title],
                EMail2MsgBoxType.e2mYesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                COlState.adxModule.LaunchMSIUpdates(latestMSIVersion);
            }
        }
    }

    /// <summary>
    /// Result of CheckIfUpdatesNeeded. It holds the action, the version to put in the dialog text
    /// (empty for None), and the isClickTwiceDeployed flag that chooses the MSI variant of the
    /// required-update dialog. The setters are private, so the values are fixed at construction.
    /// </summary>
    public class UpdateCheckInfo
    {
        public UpdateCheckInfo(UpdateAction action, string updateVersion, bool isMsi)
        {
            Action = action;
            UpdateVersion = updateVersion;
            IsMsi = isMsi;
        }

        public UpdateAction Action { get; private set; }

        public string UpdateVersion { get; private set; }

        public bool IsMsi { get; private set; }
    }
}
