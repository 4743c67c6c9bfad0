/*
 * Signs secure-messaging accounts in from an Outlook add-in, both silently and through an embedded
 * login page. The two setup methods assign a client's BeforeExecute and ExecuteError handlers
 * around one AsyncGate per call: requests wait on the gate, and an invalid-token error enters it
 * to re-authenticate with the stored auth token or, in the UI variant, to run AuthenticateUser.
 * AuthenticateUser pushes an AuthenticationPage into a message's content pane, retrying the pane
 * lookup and then falling back to ShowAuthUiInDialog, and waits on a TaskCompletionSource that the
 * page's close and login handlers complete. The login handler writes the returned tokens into a
 * binding, which is then added to SecureAccountBinding's stored list. AuthenticateInDialog runs
 * the same login in a modal window, and UnblockUser opens it once the user accepts a blocked
 * notice, with UI work marshalled through AddinModule.CurrentInstance.Runner and message state set
 * to AuthRequired during a login and restored after.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.Client.COMAddin.OL.Views;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Newtonsoft.Json;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecMsg.ClientLib.Models;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Logger = NLog.Logger;
using Action = System.Action;
using Exception = System.Exception;
using Binding = SecMsg.ClientLib.Utilities.IAccountBinding;


namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    /// <summary>
    /// Keeps no per-login state in fields; each method holds its state in locals captured by its
    /// handlers, while accounts persist through SecureAccountBinding's static Add, MakeDefault and
    /// Save.
    /// </summary>
    public static class AccountAuthentication
    {
        /// <summary>
        /// The only field; every method and handler in the class logs through this one class-named
        /// logger, so trace output from separate logins is interleaved.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region SetupAutoAuthentication
        /// <summary>
        /// Silent variant for contexts without UI. Assigning BeforeExecute and ExecuteError
        /// replaces whatever handlers the client already had. A failed re-authentication here
        /// clears the stored auth token instead of showing a login page. The gate and logger built
        /// in this call are private to this client, so separate clients re-authenticate
        /// independently.
        /// </summary>
        public static void SetupAutoAuthenticationOnly(SecureMessagingClient client, CancellationToken token)
        {
            var performanceLogging = new PerformanceLogging();
            // Both handlers use this one gate: every request waits on it before executing, and the
            // re-authentication work runs inside gate.Enter, so requests issued during that work
            // pass through the same gate.
            var gate = new AsyncGate();
            client.BeforeExecute = async (sender, args) =>
            {
                // The wait is bound to the token given at setup, not to any per-request token.
                await gate.Wait(token);
            };
            client.ExecuteError = async (sender, args) =>
            {
                // Only these two invalid-token codes are handled; any other error code reaches the
                // else branch and is not retried.
                if (args.ErrorCode == ToolbarErrorCodes.AuthFailInvalidTokenUseNewToken
                 || args.ErrorCode == ToolbarErrorCodes.AuthFailInvalidTokenReAuthenticate)
                {
                    // The account's session token has changed since the failing request was sent,
                    // so the request is retried at once without entering the gate. Example: the
                    // request went out with token A while the account now holds B.
                    if (args.SessionToken != client.Account.SessionToken)
                    {
                        args.RetryImmediately = true;
                        return;
                    }

                    //If the session token and auth token don't match we'll want to retrieve a new auth token and try to make the request again
                    try
                    {
                        // The lambda's bool becomes RetryImmediately: true after a successful
                        // ReAuthenticate, false on every other path through it.
                        args.RetryImmediately = await gate.Enter(async () =>
                        {
                            // A missing Account or a null auth token skips the ReAuthenticate
                            // attempt and goes straight to the cache-only step below.
                            if (client.Account?.AuthToken != null)
                            {
                                logger.Info("AuthToken is not null so we'll try ReAuthenticate.");
                                // ReAuthenticate is tried with the stored auth token and the setup
                                // token, so cancelling the setup token reaches this call too.
                                if (await client.ReAuthenticate(token))
                                {
                                    performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                                    {
                                        MethodName = MethodBase.GetCurrentMethod().Name,
                                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                                    });
                                    logger.Info("ReAuthenticated.");
                                    return true;
                                };

                                logger.Info("Could not ReAuthenticate. Clearing auth token.");
                                // A failed ReAuthenticate makes the stored auth token count as
                                // unusable; nulling and saving it means later failures on this
                                // account skip the attempt and go straight to the cache-only step.
                                client.Account.AuthToken = null;
                                SecureAccountBinding.Save();
                            }

                            logger.Info("Can't reauthenticate. Not using auth-ui, not a UI context. Use cache instead.");
                            // Without a usable auth token and without any UI to fall back on, the
                            // error args are flagged UseCacheOnly.
                            args.RetryImmediately = true; args.UseCacheOnly = true;
                            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                            {
                                MethodName = MethodBase.GetCurrentMethod().Name,
                                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                            });
                            return false;
                        }, token);
                    }
                    catch (OperationCanceledException)
                    {
                        logger.Info("Auto ReAuth cancelled by user.");
                        // RetryImmediately is cleared before the rethrow, so the cancellation
                        // reaches the client's caller and the request is not retried.
                        args.RetryImmediately = false;
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure during re-authentication is logged and swallowed; the
                        // request is simply not retried.
                        logger.Error(ex, "Auto ReAuth interrupted by error.");
                        args.RetryImmediately = false;
                    }
                }
                else
                {
                    //We couldn't handle this error, its not one we can authenticate to resolve.
                    args.RetryImmediately = false;
                }
            };
        }

        /// <summary>
        /// Interactive variant: besides the two invalid-token codes it handles BindingBlocked, and
        /// when silent re-authentication is not possible it shows the login page through
        /// AuthenticateUser for the given message. As in the silent variant, the assignments
        /// replace any handlers the client already had.
        /// </summary>
        public static void SetupAutoAuthenticationUi(SecureMessageViewModel message, SecureMessagingClient client, CancellationToken token)
        {
            var performanceLogging = new PerformanceLogging();
            var gate = new AsyncGate();
            client.BeforeExecute = async (sender, args) =>
            {
                // The wait uses the message's own token rather than the token parameter; the
                // parameter is the one passed to ReAuthenticate and AuthenticateUser below.
                await gate.Wait(message.Token);
            };
            client.ExecuteError = async (sender, args) =>
            {
                // BindingBlocked is included so a blocked account can reach the login page; the
                // silent variant sends that code to its no-retry branch.
                if (args.ErrorCode == ToolbarErrorCodes.AuthFailInvalidTokenUseNewToken
                 || args.ErrorCode == ToolbarErrorCodes.AuthFailInvalidTokenReAuthenticate
                 || args.ErrorCode == ToolbarErrorCodes.BindingBlocked)
                {
                    // Same stale-token check as the silent variant: a request sent with a session
                    // token that the account no longer holds is retried directly.
                    if (args.SessionToken != client.Account.SessionToken)
                    {
                        args.RetryImmediately = true;
                        return;
                    }

                    //If the session token and auth token don't match we'll want to retrieve a new auth token and try to make the request again
                    try
                    {
                        args.RetryImmediately = await gate.Enter(async () =>
                        {
                            if (client.Account?.AuthToken != null)
                            {
                                logger.Info("AuthToken is not null so we'll try ReAuthenticate.");
                                // A BindingBlocked error never calls ReAuthenticate; the &&
                                // short-circuits, and control falls through to the login page even
                                // when an auth token exists.
                                if (args.ErrorCode != ToolbarErrorCodes.BindingBlocked && await client.ReAuthenticate(token))
                                {
                                    logger.Info("ReAuthenticated.");
                                    // CommitChanges persists the refreshed tokens on the account
                                    // before the request is retried; the silent variant has no
                                    // such step.
                                    client.Account.CommitChanges();
                                    performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                                    {
                                        MethodName = MethodBase.GetCurrentMethod().Name,
                                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                                    });
                                    return true;
                                };
                                // Unlike the silent variant, the auth token is kept and control
                                // falls through to the interactive login below.
                                logger.Info("Could not ReAuthenticate.");
                            }

                            logger.Info("Try to log in again using auth-ui.");
                            //Notice that this affects the timer even if the binding was blocked.
                            //Because blocking may be asynchronous on its own. Ex: The user was
                            //idle for an extended period of time because of a DPM wipe. The binding
                            //was blocked and we are only now finding out about it. It could be time
                            //consuming to determine if that delay is because of auth-ui. So we'll
                            //measure all of these sort of events.
                            AddinModule.CurrentInstance.AuthUiStopwatch.Restart();
                            // A null binding makes AuthenticateUser take the account from
                            // message.Binding; true means the user signed in and the request is
                            // retried, false cancels it.
                            if (await AuthenticateUser(message, null, token))
                            {
                                logger.Info("Logged in, retrying request.");
                                performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                                {
                                    MethodName = MethodBase.GetCurrentMethod().Name,
                                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                                });
                                return true;
                            }
                            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                            {
                                MethodName = MethodBase.GetCurrentMethod().Name,
                                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                            });
                            logger.Info("Did not log in, cancelling request.");
                            return false;
                        }, token);
                    }
                    catch (OperationCanceledException)
                    {
                        logger.Info("Auth-UI cancelled by user.");
                        args.RetryImmediately = false;
                        throw;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Auth-UI interrupted by error.");
                        args.RetryImmediately = false;
                    }
                }
                else
                {
                    //We couldn't handle this error, its not one we can authenticate to resolve.
                    args.RetryImmediately = false;
                }
            };
        }
        #endregion

        #region DiscoverAndAuthenticate
        //Determine which user (Binding) that needs to be authenticated and then start the
        //Auth-UI dialog/window.
        public static async Task<SecureAccountBinding> DiscoverAndAuthenticateInDialog()
        {
            // Both arguments are null, so the login URL carries only the redirect parameter and
            // the account becomes whichever one the user signs in with.
            return await AuthenticateInDialog(null, null); //Don't need proposed UserName since it could not be inferred
        }

        /// <summary>
        /// Runs the login in a modal DiscoveryAuthUiWindow and returns the binding built from the
        /// login result, or null when the window closes without a login. A non-empty portalUser or
        /// portalId is added to the URL as the email or serviceGuid parameter. It blocks in
        /// ShowDialog, so it needs a thread that can host a WPF window; UnblockUser calls it
        /// through RunInUIThread.
        /// </summary>
        public static async Task<SecureAccountBinding> AuthenticateInDialog(string portalUser = null, string portalId = null)
        {
            var performanceLogging = new PerformanceLogging();
            // Used only as a completion signal: both places that complete it pass null, and the
            // method returns the captured binding variable, not this task's result.
            var tcs = new TaskCompletionSource<SecureAccountBinding>();

            // Called before the window and its auth page are built; AuthenticateUser makes the
            // same call before creating its AuthenticationPage.
            BrowserUtil.AddLicenseAndInitialize();

            logger.Info("Starting AUTH-UI login.");
            var directoryId = DirectoryClient.DirectoryId;
            var directoryUri = DirectoryClient.Instance.GetDirectoryUriFromId(directoryId);
            // A null directory id is passed on as null; a non-null id that is not a valid GUID
            // makes Guid.Parse throw here, before any window is shown.
            string auth_ui_url = GetAuthUiUrl(directoryId == null ? null : (Guid?)Guid.Parse(directoryId));

            //Hack for users who got pointed at Production because we couldn't retrieve the Directory Id
            if (directoryUri.Contains("/devlab-auth.devsite") || directoryId == "E0BA7C82-0D1E-4C19-998E-EA0D9881E3FC")
                auth_ui_url = "https://devlab-auth.devsite.example";
            else if (directoryUri.Contains("/staging") || directoryId == "27A11344-CFD4-4D31-8C91-A60F9E397C43")
                auth_ui_url = "https://staging-auth.portal.example";

            // The redirect parameter opens the query string with '?', so auth_ui_url must not
            // already carry a query, and email and serviceGuid follow with '&'. Example: with both
            // arguments set, the URL ends in
            // '?redirect=payload&email=<portalUser>&serviceGuid=<portalId>'.
            auth_ui_url += "?redirect=payload";
            if (!string.IsNullOrEmpty(portalUser))
                auth_ui_url += $"&email={portalUser}";

            if (!string.IsNullOrEmpty(portalId))
                auth_ui_url += $"&serviceGuid={portalId}";
            
            // The handlers below are attached before ShowDialog, so they are in place by the time
            // the page can raise LogInComplete.
            var d = new DiscoveryAuthUiWindow();
            // Captured by the login handler and returned at the end; it stays null unless
            // LogInComplete fires.
            var binding = (SecureAccountBinding)null;

            // Starting the page waits for Loaded, which ShowDialog raises once the window is
            // shown.
            d.Loaded += (sender, args) => {
                d.AuthPage.Start(auth_ui_url, false);
                // Subscribed inside Loaded, and so after the login handler below; on LogInComplete
                // it runs once that handler has reached its first pending await, and it only
                // completes tcs.
                d.AuthPage.LogInComplete += (o, eventArgs) => {
                    tcs.SetResult(null);
                };
            };

            // Builds and stores the account from the login result, asks whether to make it the
            // default when other accounts exist, then closes the window, which lets ShowDialog
            // return.
            d.AuthPage.LogInComplete += async (sender, args) => {
                string username = args.ViewModel.UserName;
                var portalGuid = args.ViewModel.PortalGuid;

                // The cast expects FromUserAndPortalGuid to return a SecureAccountBinding. The
                // assignments that follow mark the binding registered, activated and unblocked,
                // carrying the tokens from the login.
                binding = (SecureAccountBinding)SecureAccountBinding.FromUserAndPortalGuid(username, portalGuid);
                binding.IsRegistered = true;
                binding.IsActivated = true;
                binding.IsBlocked = false;
                binding.AuthToken = args.ViewModel.AuthKey;
                binding.SessionToken = args.ViewModel.SessionToken;
                binding.SsoIdProxyUrl = args.ViewModel.IdProxyUrl;

                //This will handle the issue of getting empty token responses from the Auth-UI login service
                if (!string.IsNullOrEmpty(binding.SessionToken) && string.IsNullOrEmpty(binding.AuthToken))
                {
                    logger.Info("Auth-UI returned session token but no auth token. Getting new auth token.");
                    // Fire-and-forget with CancellationToken.None: the window closes and the
                    // binding is returned without waiting, so the new auth token is committed
                    // through client.Account only whenever this task finishes.
                    _ = Task.Run(async () => {
                        try
                        {
                            var client = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding).GetClient();
                            client.Account.SessionToken = binding.SessionToken;
                            if (await client.GetAuthToken(CancellationToken.None))
                            {
                                logger.Info("Got new auth token.");
                                client.Account.CommitChanges();
                            }
                            else
                            {
                                logger.Warn("Didn't get new auth token.");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            throw; //Continue cancellation
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Can't get a new auth token.");
                        }
                    }
                    , CancellationToken.None);
                    
                }
                else if (!string.IsNullOrEmpty(binding.AuthToken) && string.IsNullOrEmpty(binding.SessionToken))
                {
                    // The session is looked up before the task starts; the task then commits the
                    // binding only if ReAuthenticate succeeds and saves nothing on failure, and
                    // the login does not wait for it.
                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                    logger.Info("Auth-UI returned an auth token but no session. Getting new session.");
                    _ = Task.Run(async () => {
                        var client = await session.GetClient();
                        if (await client.ReAuthenticate(CancellationToken.None))
                        {
                            logger.Info("Authenticated, got a session token.");
                            binding.CommitChanges();
                        }
                        else
                        {
                            logger.Warn("Attempted to authenticate FAILED with the auth token. Not saving either.");
                        }
                    });
                }
                else
                {
                    // This branch also takes the case where both tokens are empty, committing the
                    // binding as it stands.
                    logger.Info("Auth-UI returned auth token and session.");
                    binding.CommitChanges(); // Will persist changes to Auth and Session Token 
                }

                // After the add, showMakeDefault is decided only by the account count: one stored
                // account is made default and saved without asking, more than one gets the prompt
                // unless the binding is already default. Example: a first activation gives a count
                // of 1 and no prompt; a second gives 2 and a prompt.
                bool showMakeDefault = SecureAccountBinding.Add(binding);
                if (SecureAccountBinding.All.Count() == 1) //When this is the only account make it the default
                {
                    showMakeDefault = false;
                    SecureAccountBinding.MakeDefault(binding, true);
                    SecureAccountBinding.Save();
                }
                else
                {
                    showMakeDefault = true;
                }

                if (showMakeDefault && !binding.IsDefault)
                {
                    // The prompt is shown on the auth page and awaited; Accept makes the binding
                    // default, Secondary only closes, and Secondary is the one marked as the
                    // default choice.
                    await d.AuthPage.ShowDialog((dvm, close) =>
                    {
                        // A null ServiceSettings yields a null format argument, which
                        // string.Format renders as an empty string in the message.
                        var message = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.COlUIHandlerMessage.SetNewActivationAsDefaultMessage],
                            binding.ServiceSettings?.ServiceName,
                            binding.PortalUser);
                        dvm.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.DefaultActivation];
                        dvm.Message = message;
                        dvm.AcceptVisibility = Visibility.Visible;
                        dvm.SecondaryVisibility = Visibility.Visible;
                        // The confirm and cancel captions are reused from the delete-forever
                        // resource keys.
                        dvm.AcceptCaption = SecMsgResources.Instance[SecMsgResourceKey.ViewMessageList.DELETE_FOREVER.CONFIRM];
                        dvm.IsAcceptDefault = false;
                        dvm.IsSecondaryDefault = true;
                        dvm.SecondaryCaption = SecMsgResources.Instance[SecMsgResourceKey.ViewMessageList.DELETE_FOREVER.CANCEL];
                        dvm.AcceptCommand = new ActionCommand(() =>
                        {
                            SecureAccountBinding.MakeDefault(binding, true);
                            close();
                        });
                        dvm.SecondaryCommand = new ActionCommand(() =>
                        {
                            close();
                        });
                        dvm.UserHeaderVisibility = Visibility.Visible;
                    }, CancellationToken.None);

                }

                // Closing the window ends the ShowDialog call in the outer method; any exception
                // from Close is swallowed so the handler still finishes.
                await AddinModule.CurrentInstance.Runner.Run(() => {
                    try
                    {
                        d.Close();
                    }
                    catch { }
                });
            };

            // ShowDialog blocks here until the window closes. A window closed without a login
            // completes the task here with no binding.
            d.ShowDialog();
            // A no-op when the login path already completed tcs. When the user closed the window
            // without logging in, this is what completes it, with binding still null.
            tcs.TrySetResult(null);

            // Completes at once, since tcs has been set on one of the two paths by this point.
            await tcs.Task;

            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            // The binding may still be awaiting one of the token tasks started in the login
            // handler when it is returned.
            return binding;
        }

        /// <summary>
        /// Resolves the auth-ui base URL. A non-empty RuntimeOps.AuthUiUrl preference wins
        /// outright. Otherwise Configuration.IdProxyUrl is used, unless the directory URI or id
        /// matches one of two fixed directories, which switch to their own auth-ui host. Example:
        /// with no preference and a directory URI containing '/staging', the staging host is
        /// returned.
        /// </summary>
        private static string GetAuthUiUrl(Guid? directoryId = null)
        {
            var performanceLogging = new PerformanceLogging();
            if (!string.IsNullOrEmpty(AddinModule.Preferences.RuntimeOps.AuthUiUrl))
            {
                return AddinModule.Preferences.RuntimeOps.AuthUiUrl;
            }

            // The default result when neither directory check below matches.
            var authUiUrl = Configuration.IdProxyUrl;
            // With no id passed, the id comes from DirectoryClient; with none set there either, the
            // id stays null and the IdProxy URL is kept.
            directoryId = directoryId ?? (DirectoryClient.DirectoryId == null ? null : (Guid?)Guid.Parse(DirectoryClient.DirectoryId));
            // ToString("D") gives the hyphenated form without braces, and a null id passes null. A
            // Guid.Empty argument is not null, so the ?? above keeps it rather than reading
            // DirectoryClient.
            var directoryUri = DirectoryClient.Instance.GetDirectoryUriFromId(directoryId?.ToString("D"));

            // The dev check is tried first, so a URI containing both markers gets the dev host.
            if (directoryUri.Contains("/devlab-auth.devsite") || directoryId == Guid.Parse("E0BA7C82-0D1E-4C19-998E-EA0D9881E3FC"))
            {
                authUiUrl = "https://devlab-auth.devsite.example";
            }
            else if (directoryUri.Contains("/staging") || directoryId == Guid.Parse("27A11344-CFD4-4D31-8C91-A60F9E397C43"))
            {
                authUiUrl = "https://staging-auth.portal.example";
            }


            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return authUiUrl;
        }
        #endregion

        #region AuthenticateUser
        /// <summary>
        /// Returns the subject of the item open in the active inspector, or an empty string when
        /// there is no inspector or item. A current item that is not a MailItem makes the cast
        /// throw; the finally block still releases the inspector.
        /// </summary>
        private static string GetSubject()
        {
            MailItem mailItem = null;
            string subject = string.Empty;
            Inspector inspector = AddinModule.CurrentInstance.outlookApp.ActiveInspector();
            try
            {
                if (inspector != null)
                    mailItem = (MailItem)inspector.CurrentItem;
                if (mailItem != null)
                    subject = mailItem.Subject;
            }
            finally
            {
                if (inspector != null)
                    Marshal.ReleaseComObject(inspector);
            }
            return subject;
        }

        /// <summary>
        /// Writes a subject back to the active inspector's mail item; AuthenticateUser uses it to
        /// restore the subject captured before the login page was shown. With no inspector or item,
        /// nothing is written.
        /// </summary>
        private static void SetSubject(string subject)
        {
            logger.Trace($"AccountAuthentication :: SetSubject 1, subject: {subject}");
            MailItem mailItem = null;
            Inspector inspector = AddinModule.CurrentInstance.outlookApp.ActiveInspector();
            logger.Trace($"AccountAuthentication :: SetSubject 2, is inspector null: {inspector == null}");
            try
            {
                if (inspector != null)
                {
                    mailItem = (MailItem)inspector.CurrentItem;
                    logger.Trace($"AccountAuthentication :: SetSubject 3, is mailItem null {mailItem == null}");
                }
                if (mailItem != null)
                {
                    mailItem.Subject = subject;
                    logger.Trace($"AccountAuthentication :: SetSubject 4, mailItem subject: {mailItem?.Subject}");
                }
                logger.Trace("AccountAuthentication :: SetSubject 5");
            }
            finally
            {
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                    logger.Trace("AccountAuthentication :: SetSubject 6");
                }
            }
        }

        /// <summary>
        /// Resolves the recipients of the mail being composed, taken from the active inspector or,
        /// when none is open, from the explorer's inline response. Every COM object obtained here
        /// is released in the finally block, with the recipients released first and the explorer
        /// last.
        /// </summary>
        private static void ResolveAllRecipients()
        {
            MailItem mailItem = null;
            Recipients mailInspectorRecipients = null;
            Inspector inspector = AddinModule.CurrentInstance.outlookApp.ActiveInspector();
            logger.Trace($"AccountAuthentication :: ResolveAllRecipients 1, is inspector null: {inspector == null}");
            // The explorer is fetched even when an inspector exists, so the finally block releases
            // it in either case.
            Explorer explorer = AddinModule.CurrentInstance.outlookApp.ActiveExplorer();
            logger.Trace($"AccountAuthentication :: ResolveAllRecipients 2, is explorer null: {explorer == null}");
            if (inspector != null)
            {
                mailItem = (MailItem)inspector.CurrentItem;
                logger.Trace($"AccountAuthentication :: ResolveAllRecipients 3, is mailItem null: {mailItem == null}");
            }
            else if (explorer != null)
            {
                // ActiveInlineResponse is read through late-bound InvokeMember on the COM
                // explorer; the as-cast leaves mailItem null when the result is not a MailItem,
                // and then nothing is resolved.
                mailItem = explorer.GetType().InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                logger.Trace($"AccountAuthentication :: ResolveAllRecipients 4, is mailItem null: {mailItem == null}");
            }
            if (mailItem != null)
            {
                mailInspectorRecipients = mailItem.Recipients;
                // The recipients are serialized to JSON only when Trace is enabled, so the
                // serialization is skipped otherwise.
                if (logger.IsTraceEnabled)
                    logger.Trace($"AccountAuthentication :: ResolveAllRecipients 5, recipients: {JsonConvert.SerializeObject(mailInspectorRecipients)}");
            }
            try
            {
                if (mailInspectorRecipients != null)
                {
                    mailInspectorRecipients.ResolveAll();
                    logger.Trace("AccountAuthentication :: ResolveAllRecipients 6");
                }
                logger.Trace("AccountAuthentication :: ResolveAllRecipients 7");
            }
            finally
            {
                if (mailInspectorRecipients != null)
                {
                    Marshal.ReleaseComObject(mailInspectorRecipients);
                    logger.Trace("AccountAuthentication :: ResolveAllRecipients 8");
                }
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                    logger.Trace("AccountAuthentication :: ResolveAllRecipients 9");
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                    logger.Trace("AccountAuthentication :: ResolveAllRecipients 10");
                }
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    logger.Trace("AccountAuthentication :: ResolveAllRecipients 11");
                }
            }
        }

        /// <summary>
        /// Shows the login page inside the message's content pane and returns true once the user
        /// has signed in. If no pane can be found, it falls back to a dialog. If the login
        /// interrupted a send, the mail is sent again once the login succeeds. Cancelling the
        /// token throws OperationCanceledException.
        /// </summary>
        public static async Task<bool> AuthenticateUser(SecureMessageViewModel message, Binding binding, CancellationToken token, IContentViewPage contentPane = null)
        {
            var performanceLogging = new PerformanceLogging();

            // Pages pushed onto the content pane are kept here so the finally block can pop them,
            // dialog page first and login page second.
            FrameworkElement page = null;
            FrameworkElement dpage = null;
            // Set only when the login interrupted a send dialog; after a successful login, the
            // mail is then sent again.
            bool sendAfterLogin = false;
            // Captured before any login page is shown, then written back when the user logs in or
            // closes the page.
            var originalSubject = GetSubject();

            try
            {
                // An explicit binding wins over the message's. When both are null, the login goes
                // ahead without a known account, and the binding is created from the login result.
                binding = binding ?? message?.Binding;
                if(binding == null) logger.Info($"Binding is null, not associated with message/account.");
                // Kept when there is no message; every restore below only touches message.State
                // when a message exists.
                var initialState = PelleMexState.AuthRequired;
                // Completed false by the close command or the wrong-user path, and true by a
                // successful login, possibly only after the make-default prompt has been answered.
                var logInEvt = new TaskCompletionSource<bool>();

                if (message != null)
                {
                    // On the UI runner: remember the state, switch to AuthRequired and look up the
                    // pane. A PageDialog pane means the login came during a send, so the dialog is
                    // closed, the lookup is repeated with true, and sendAfterLogin is set.
                    await AddinModule.CurrentInstance.Runner.Run(() => {
                        initialState = message.State;
                        message.State = PelleMexState.AuthRequired;
                        contentPane = AddinModule.FindContentPane(message, false);
                        if (contentPane is PageDialog dialog)
                        {
                            logger.Info("Need to authenticate during send. Closing dialog, cancelling send.");
                            dialog.Close();
                            contentPane = AddinModule.FindContentPane(message, true);
                            sendAfterLogin = true;
                        }
                    });
                    logger.Trace($"Captured initial state: {initialState}." + (contentPane != null ? "Found content pane." : "Content pane was not found."));
                }

                PublicGetServiceResponse portalInfo = null;
                // With a pane, the login page is hosted in it; without one, the else branch
                // retries the lookup and then falls back to a dialog.
                if (contentPane != null)
                {
                    var session = AddinModule.CurrentInstance.Sessions
                        .GetSessionFromBinding(binding);

                    // A null session, or one without a portal, gives Guid.Empty, which skips the
                    // portal lookup and uses the client's own directory id instead.
                    var portalGuid = session?.PortalGuid ?? Guid.Empty;

                    OutlookTransaction.Continue(OutlookTransaction.GetCurrentTransaction());
                    var directoryId = Guid.Empty;
                    // Portal information supplies the directory id for the auth-ui URL, the
                    // service name for the default prompt and, when the binding has no BaseUrl,
                    // the MessageService URL, which is saved on the UI runner.
                    if (portalGuid != Guid.Empty)
                    {
                        (directoryId, portalInfo) = await DirectoryClient.Instance.GetPortalInformation(portalGuid, CancellationToken.None, true);
                        if (binding.BaseUrl == null && portalInfo?.Urls?.ContainsKey(ServiceUrlType.MessageService) == true)
                        {
                            binding.BaseUrl = portalInfo.Urls[ServiceUrlType.MessageService];
                            await AddinModule.CurrentInstance.Runner.Run(() =>
                            {
                                SecureAccountBinding.Save();
                            });
                        }
                        logger.Info($"BaseUrl: {binding.BaseUrl}");
                    }
                    else
                    {
                        //Just use the Client DirectoryClientId if we don't have one. Home for example
                        directoryId = DirectoryClient.DirectoryId == null ? Guid.Empty : Guid.Parse(DirectoryClient.DirectoryId);
                    }

                    //We'll try and retrieve the specific auth-ui url
                    string auth_ui_url = GetAuthUiUrl(directoryId);
                    logger.Info("Starting AUTH-UI login.");

                    var resetBrowserCache = true;
                    if (binding != null)
                    {
                        try
                        {
                            // The HEAD fingerprint of the auth-ui URL is compared with the one
                            // stored on the binding; a change is logged, stored and saved.
                            // Example: a stored 'Content-Length: 100' against a new 120 differs,
                            // so the new text replaces it.
                            string head = await GetChangeHeaders(auth_ui_url);

                            // The cast expects a SecureAccountBinding; any other implementation
                            // throws here and, like a failed HEAD request, is caught and logged
                            // below, so the login still goes ahead.
                            if (((SecureAccountBinding)binding).AuthUiHead != head)
                            {
                                if (!string.IsNullOrEmpty(((SecureAccountBinding)binding).AuthUiHead))
                                {
                                    logger.Info($"New version of Auth-UI detected. Resetting cache." +
                                        $"\r\n-----Current-----\r\n{head}" +
                                        $"\r\n-----Previous-----\r\n{((SecureAccountBinding)binding).AuthUiHead}" +
                                        $"\r\n");
                                    resetBrowserCache = true;
                                }
                                else
                                    logger.Info($"Recording auth-ui version for this account for the first time:\r\n{head}");

                                ((SecureAccountBinding)binding).AuthUiHead = head;
                                SecureAccountBinding.Save();
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, $"Tried to make Head request on auth-ui url but it failed. Can't determine if new version available.");
                        }
                    }

                    //Notice that this needs to run after we've checked head. The login will now succeed
                    //but we want to make sure we determine if we need to reset the cache before we sign in.
                    await AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        // Runs on the UI runner because it creates and pushes WPF pages; the new
                        // page is given the method's cancellation token.
                        BrowserUtil.AddLicenseAndInitialize();
                        logger.Info("Reseting the browser cache in case auth-ui has been updated.");
                        resetBrowserCache = true;

                        var authPage = new AuthenticationPage(token);
                        page = authPage;
                        // Pushed before the URL is completed; the finally block pops it again on
                        // the way out.
                        contentPane.Push(page);

                        // There are three query forms. No binding gives only the redirect. A
                        // binding without a portal puts the email first. A binding with a portal
                        // adds serviceGuid and email. Example: a user with no portal gives
                        // '?email=<PortalUser>&redirect=payload'.
                        if (binding == null)
                        {
                            auth_ui_url += "?redirect=payload";
                        }
                        else if (binding.PortalGuid == Guid.Empty)
                        {
                            auth_ui_url += $"?email={binding.PortalUser}&redirect=payload";
                        }
                        else
                        {
                            auth_ui_url += $"?serviceGuid={binding.PortalGuid}&email={binding.PortalUser}&redirect=payload";
                        }

                        // A blocked binding goes through UnBlock on the same URL instead of Start.
                        if (binding?.IsBlocked == true)
                        {
                            authPage.UnBlock(auth_ui_url);
                        }
                        else
                        {
                            authPage.Start(auth_ui_url, message?.Options?.IsCompose != true); //don't use cache for compose scenario
                        }


                        // This inner Run is not awaited, so the close command is assigned whenever
                        // the runner executes it. Closing completes the login with false, then
                        // restores the recipients and subject.
                        AddinModule.CurrentInstance.Runner.Run(() =>
                        {
                            authPage.ViewModel.CloseCommand = new SimpleCommand(() =>
                            {
                                logInEvt.SetResult(false);

                                //Resolve recipient and set subject
                                //We want to resolve recipients to trigger OutlookApp_Resolved event
                                ResolveAllRecipients();
                                SetSubject(originalSubject);
                            });
                        });

                        // Runs when the page reports a login. It restores the recipients and
                        // subject and rejects a login as a different user. Otherwise it stores the
                        // tokens on the binding and completes logInEvt with true, after the
                        // make-default prompt when one is shown.
                        authPage.LogInComplete += async (sender, args) =>
                        {
                            //Resolve recipient and set subject
                            //We want to resolve recipients to trigger OutlookApp_Resolved event
                            ResolveAllRecipients();
                            SetSubject(originalSubject);

                            // The comparison ignores case, so names that differ only in letter
                            // case count as the same user and skip the alias check.
                            if (binding != null && string.Compare(args.ViewModel.UserName, binding.PortalUser, true) != 0) //Possibly an alias
                            {
                                logger.Info($"Auth-UI UserName: {args.ViewModel.UserName}, Expected: {binding.PortalUser}. Now check if {args.ViewModel.UserName} is an alias.");

                                // A temporary client built from the login's user, auth key and
                                // session token, plus the binding's BaseUrl and PortalGuid,
                                // fetches the aliases of the user who just signed in.
                                var userAliasesResponse = await AddinModule.CurrentInstance.Sessions.GetTempClient(
                                        binding.BaseUrl,
                                        args.ViewModel.UserName,
                                        binding.PortalGuid,
                                        args.ViewModel.AuthKey,
                                        args.ViewModel.SessionToken)
                                        .ExecuteTaskAsync(new GetUserAliases(), token);

                                // The aliases returned for the entered user are added to the
                                // expected binding's alias list before the check below.
                                foreach (var alias in userAliasesResponse.Response.Results)
                                {
                                    binding.Aliases.Add(alias.EmailAddress);
                                }

                                // The login is accepted only if the expected PortalUser is among
                                // the entered user's aliases, compared without regard to case.
                                // Otherwise the binding's PortalUser is replaced by the entered
                                // name and committed, the page's login is cancelled, an error page
                                // is pushed, and logInEvt completes with false.
                                if (binding.Aliases.Select(a => a.ToLower()).All(ua => string.Compare(ua, binding.PortalUser, true) != 0))
                                {
                                    logger.Info($"Auth-UI UserName: {args.ViewModel.UserName} != binding.PortalUser: {binding.PortalUser}," +
                                        $" or any alias: {string.Join(",", binding.Aliases)}. Did user enter wrong credentials?");
                                    binding.PortalUser = args.ViewModel.UserName;
                                    binding.CommitChanges();

                                    //Cancel the dialog
                                    args.IsCancelled = true;

                                    // dpage is assigned so that the finally block also pops this
                                    // error page when the method ends.
                                    await Task.Run(async () => {
                                        await AddinModule.CurrentInstance.Runner.Run(() => {

                                            dpage = new DialogPage();
                                            var dialog = new torvelia.Client.ToolbarUi.ViewModels.DialogViewModel
                                            {
                                                Title = SecMsgResources.Instance[SecMsgResourceKey.ViewLogin.ATTEMPT_FAILED],
                                                Message = SecMsgResources.Instance[SecMsgResourceKey.ViewLogin.INCORRECT_EMAIL],
                                                AcceptVisibility = Visibility.Collapsed,
                                                ErrorHeaderVisibility = Visibility.Visible
                                            };


                                            dpage.DataContext = dialog;
                                            contentPane.Push(dpage);

                                            logInEvt.SetResult(false);
                                        });
                                    });

                                    // Returns before any token is stored, so the binding keeps its
                                    // previous tokens.
                                    return;
                                }
                            }

                            // With no binding given, the account is created from the login result.
                            if (binding == null)
                            {
                                binding = SecureAccountBinding.FromUserAndPortalGuid(args.ViewModel.UserName, args.ViewModel.PortalGuid);
                            }

                            // A binding without a portal takes the portal chosen during login, so
                            // the portal check after the wait can load settings for it.
                            if (binding.PortalGuid == Guid.Empty)
                            {
                                binding.PortalGuid = args.ViewModel.PortalGuid;
                            }

                            binding.IsRegistered = true;
                            binding.IsActivated = true;
                            binding.IsBlocked = false;
                            binding.AuthToken = args.ViewModel.AuthKey;
                            binding.SessionToken = args.ViewModel.SessionToken;
                            binding.SsoIdProxyUrl = args.ViewModel.IdProxyUrl; 

                            //This will handle the issue of getting empty token responses from the Auth-UI login service
                            if (!string.IsNullOrEmpty(binding.SessionToken) && string.IsNullOrEmpty(binding.AuthToken))
                            {
                                logger.Info("Auth-UI returned session token but no auth token. Getting new auth token.");
                                // The same auth-token fetch as in AuthenticateInDialog, but it
                                // uses the session found before the login and the method's token;
                                // the login completes without waiting for it.
                                _ = Task.Run(async () => {
                                    try
                                    {
                                        var client = await session.GetClient();
                                        client.Account.SessionToken = binding.SessionToken;
                                        if (client.GetAuthToken(token).Result)
                                        {
                                            logger.Info("Got new auth token.");
                                            client.Account.CommitChanges();
                                        }
                                        else
                                        {
                                            logger.Warn("Didn't get new auth token.");
                                        }
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        throw; //Continue cancellation
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error(ex, "Can't get a new auth token.");
                                    }
                                }, token);
                            }
                            else if (!string.IsNullOrEmpty(binding.AuthToken) && string.IsNullOrEmpty(binding.SessionToken))
                            {
                                logger.Info("Auth-UI returned an auth token but no session. Getting new session.");
                                // As in the dialog variant, the binding is committed only if
                                // ReAuthenticate succeeds, and the login result does not wait for
                                // this task.
                                _ = Task.Run(async () => {
                                    var client = await session.GetClient();
                                    if(await client.ReAuthenticate(CancellationToken.None))
                                    {
                                        logger.Info("Authenticated, got a session token.");
                                        binding.CommitChanges();
                                    }
                                    else
                                    {
                                        logger.Warn("Attempted to authenticate FAILED with the auth token. Not saving either.");
                                    }
                                });
                            }
                            else
                            {
                                logger.Info("Auth-UI returned auth token and session.");
                                binding.CommitChanges(); // Will persist changes to Auth and Session Token 
                            }

                            // The same account-count rule as in AuthenticateInDialog decides
                            // whether the make-default prompt is offered.
                            bool showMakeDefault = SecureAccountBinding.Add((SecureAccountBinding)binding);
                            if (SecureAccountBinding.All.Count() == 1) //When this is the only account make it the default
                            {
                                showMakeDefault = false;
                                SecureAccountBinding.MakeDefault(binding, true);
                                SecureAccountBinding.Save();
                            }
                            else
                            {
                                showMakeDefault = true;
                            }

                            // On the UI runner. With a prompt, logInEvt completes only when the
                            // user picks an answer, and each answer pops the prompt. Without one,
                            // the login page is popped and logInEvt completes with true at once.
                            await AddinModule.CurrentInstance.Runner.Run(() =>
                            {
                                if (showMakeDefault && !binding.IsDefault)
                                {

                                    dpage = new DialogPage();
                                    // portalInfo is null when no portal guid was known, which
                                    // leaves the service name empty in the message.
                                    var defaultMessage = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.COlUIHandlerMessage.SetNewActivationAsDefaultMessage],
                                        portalInfo?.ServiceName,
                                        binding.PortalUser);
                                    var dialog = new torvelia.Client.ToolbarUi.ViewModels.DialogViewModel
                                    {
                                        Title = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.DefaultActivation],
                                        Message = defaultMessage,
                                        AcceptVisibility = Visibility.Visible,
                                        SecondaryVisibility = Visibility.Visible,
                                        AcceptCaption = SecMsgResources.Instance[SecMsgResourceKey.ViewMessageList.DELETE_FOREVER.CONFIRM],
                                        IsAcceptDefault = false,
                                        IsSecondaryDefault = true,
                                        SecondaryCaption = SecMsgResources.Instance[SecMsgResourceKey.ViewMessageList.DELETE_FOREVER.CANCEL],
                                        AcceptCommand = new ActionCommand(() =>
                                        {
                                            SecureAccountBinding.MakeDefault(binding, true);
                                            logInEvt.SetResult(true);
                                            contentPane.Pop(ref dpage);
                                        }),
                                        SecondaryCommand = new ActionCommand(() =>
                                        {
                                            logInEvt.SetResult(true);
                                            contentPane.Pop(ref dpage);
                                        }),
                                        UserHeaderVisibility = Visibility.Visible
                                    };


                                    dpage.DataContext = dialog;
                                    contentPane.Push(dpage);
                                    return;
                                }
                                showMakeDefault = false;
                                contentPane.Pop(ref page);
                                logInEvt.SetResult(true);
                            });
                        };
                    });

                    // Whichever finishes first ends the wait: the login result, or the token's
                    // task on cancellation.
                    await Task.WhenAny(logInEvt.Task, token.AsTask());

                    // When the client has no MessageApiVersion yet, Ping is called and the version
                    // is logged.
                    if (session != null)
                    {
                        var messageClient = await session.GetClient();
                        if (messageClient != null && string.IsNullOrEmpty(messageClient.Status?.MessageApiVersion))
                        {
                            messageClient.Ping();
                            logger.Info($"MsgAPI Version is now {messageClient.Status.MessageApiVersion}");
                        }
                    }

                    // State goes back to the value captured before AuthRequired was set, for every
                    // outcome that reaches this point, a closed page included.
                    logger.Trace($"Restoring state to {initialState}.");
                    await AddinModule.CurrentInstance.Runner.Run(() => {
                        if (message != null)
                            message.State = initialState;
                    });

                    // If logInEvt is not completed, only the token's task finished, so the else
                    // branch throws through ThrowIfCancellationRequested.
                    if (logInEvt.Task.IsCompleted)
                    {
                        // A successful login without a portal is only logged; with a portal, the
                        // shared binding list, settings, aliases and ribbon buttons are refreshed.
                        if (logInEvt.Task.Result && binding.PortalGuid == Guid.Empty)
                        {
                            logger.Info("Missing PortlGuid.");
                        }
                        else if (logInEvt.Task.Result && binding.PortalGuid != Guid.Empty)
                        {
                            // SecureAccountBindings is static on SecureMessageViewModel and is
                            // refreshed from SecureAccountBinding.All, so it includes an account
                            // added by this login.
                            SecureMessageViewModel.SecureAccountBindings = SecureAccountBinding.All;
                            //Try load settings and aliases                        
                            await SecureAccountBinding.LoadSettingsAndAliases(binding);

                            await AddinModule.CurrentInstance.ReloadAccountRibbonButtons(binding);
                        }

                        if(sendAfterLogin && logInEvt.Task.Result)
                        {
                            // Fire-and-forget: after a 500 ms pause, the message's mail item is
                            // sent on the UI runner, and the container used to reach it is
                            // disposed after Send.
                            Task.Run(async () => {
                                //give the ui time to settle so the mail item can be sent from the Send command
                                await Task.Delay(TimeSpan.FromMilliseconds(500));
                                await AddinModule.CurrentInstance.Runner.Run(() => {
                                    using (CComContainer container = new CComContainer())
                                        message.GetMailItem(container).Send();
                                });
                            });
                        }

                        // The finally block still runs after this return and pops any pages left
                        // on the pane.
                        return logInEvt.Task.Result;
                    }
                    else
                    {
                        //cancelled
                        token.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    // Makes up to four more lookups, one second apart, after the one made at the
                    // start. Example: a pane found on the second retry leaves attempt at 3, which
                    // is logged as 'Attempt 3 of 5'. With no message, each lookup is made with a
                    // null message.
                    int attempt = 1;
                    while (contentPane == null && attempt < 5)
                    {
                        logger.Error($"Attempt {attempt} of 5 failed to find content pane. Retrying in 1 second.");
                        attempt++;
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        await AddinModule.CurrentInstance.Runner.Run(() => contentPane = AddinModule.FindContentPane(message, false));
                    }

                    if (contentPane != null)
                    {
                        logger.Error($"Attempt {attempt} of 5 found the content pane.");
                        // This calls the method again with the pane that was found, so it takes
                        // the branch for a pane that exists. The message's state is put back first,
                        // so the call captures it and not AuthRequired.
                        await AddinModule.CurrentInstance.Runner.Run(() => { if (message != null) message.State = initialState; });
                        return await AuthenticateUser(message, binding, token, contentPane); //<-----returning, exiting the whole thing
                    }

                    logger.Error($"Attempt {attempt} of 5 didn't find the content pane. Opening up a dialog.");
                    bool result = false;
                    // The dialog path calls back into AuthenticateUser with the dialog as the pane
                    // and no message, so sendAfterLogin and message state play no part there.
                    result = await ShowAuthUiInDialog(binding, token);

                    await AddinModule.CurrentInstance.Runner.Run(() => {
                        // Pen icons and ribbon buttons are reloaded after the dialog closes,
                        // whatever its result.
                        AddinModule.CurrentInstance.LoadPenIconsAndActivateRibbonButtons();
                        if (message != null)
                            message.State = initialState;
                    });

                    return result;
                }

            }
            catch (OperationCanceledException)
            {
                // Both catch blocks log and rethrow, so callers see the original exception, and
                // the finally block still pops the pages.
                logger.Info("Authenticate cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "AuthenticateUser failed.");
                throw;
            }
            finally
            {
                // Runs on every exit, exceptions and successful returns included; the dialog page
                // is popped before the login page, the reverse of the order they were pushed.
                await AddinModule.CurrentInstance.Runner.Run(() => {
                    contentPane?.Pop(ref dpage);
                    contentPane?.Pop(ref page);
                });
            }

            // Reached only if the cancellation check above does not throw.
            logger.Info("AuthenticateUser returning false.");
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return false;
        }

        /// <summary>
        /// Builds a fingerprint of the resource at url from a HEAD request: the Last-Modified and
        /// Content-Length header values, each empty when absent, on two lines. AuthenticateUser
        /// compares it with the value stored on the binding to detect a changed auth-ui. Example:
        /// Content-Length 512 with no Last-Modified gives 'Last-Modified: ' followed by
        /// 'Content-Length: 512'.
        /// </summary>
        private static async Task<string> GetChangeHeaders(string url)
        {
            var performanceLogging = new PerformanceLogging();
            var request = await SecureMessagingClient.Head(url);
            string last_modified = String.Empty, content_length = String.Empty;
            foreach (var header in request.Headers)
            {
                // Header names are matched with case-sensitive ==, and a repeated header leaves
                // its last value.
                if (header.Name == "Last-Modified")
                    last_modified = header.Value.ToString();

                if (header.Name == "Content-Length")
                    content_length = header.Value.ToString();
            }
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return $"Last-Modified: {last_modified}" +
                $"\nContent-Length: {content_length}";
        }
        #endregion

        /// <summary>
        /// Shows a blocked notice in a content pane and, once the user accepts, opens
        /// AuthenticateInDialog for the account; it returns true only if that login produced a
        /// binding. It returns false without a login when no pane is found, and throws
        /// OperationCanceledException when the token is cancelled before Accept.
        /// </summary>
        public static async Task<bool> UnblockUser(SecureMessageViewModel message, Binding binding, CancellationToken token, IContentViewPage contentPane = null)
        {
            var performanceLogging = new PerformanceLogging();

            // Undefined stays in place when there is no message, and the restores below skip a
            // null message.
            PelleMexState initialState = PelleMexState.Undefined;
            await AddinModule.CurrentInstance.Runner.Run(() => {
                if (message != null)
                {
                    initialState = message.State;
                    //We don't want to remain in the CreateMode state b/c the proper initial state will
                    //be determined by the result of the unblock dialog closing.
                    message.State = PelleMexState.AuthRequired;
                }
                // Pane lookup order: the pane passed in, then the message's pane, then the one
                // from MessageContentPaneForm.ActiveContentPane.
                contentPane = contentPane ?? AddinModule.FindContentPane(message, false) ?? MessageContentPaneForm.ActiveContentPane();
            });
            // With no pane, the state is restored and false is returned before any notice or login
            // is shown.
            if (contentPane == null)
            {
                await AddinModule.CurrentInstance.Runner.Run(() => {
                    if (message != null)
                        message.State = initialState;
                });
                logger.Error("Could not find the content pane.");
                performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return false;
            }

            // Only the Accept command completes this source, so the wait below ends on Accept or
            // on cancellation.
            var unblockEvent = new TaskCompletionSource<bool>();
            await AddinModule.CurrentInstance.Runner.Run(() => {
                DialogPage dpage = new DialogPage();
                var dialog = new torvelia.Client.ToolbarUi.ViewModels.DialogViewModel
                {
                    Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Title],
                    Message = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Body],
                    AcceptVisibility = Visibility.Visible,
                    AcceptCaption = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.UnblockActivation],
                    ErrorHeaderVisibility = Visibility.Visible
                };


                dialog.AcceptCommand = new ActionCommand(() =>
                {
                    unblockEvent.SetResult(true);
                });

                dpage.DataContext = dialog;
                contentPane.Push(dpage);
            });

            // Waits for Accept or for the token; the state is restored afterwards in either case.
            await Task.WhenAny(unblockEvent.Task, token.AsTask());

            //Set back to last state
            if (message != null)
            {
                await AddinModule.CurrentInstance.Runner.Run(() => {
                    message.State = initialState;
                });
            }

            // RunInUIThread yields the lambda's own task, so one await unwraps that task and the
            // other its bool.
            if (unblockEvent.Task.IsCompleted)
            {
                //User chose to unblock...
                return await await AddinModule.CurrentInstance.Runner.RunInUIThread(async () => {
                    logger.Debug("User chose to unblock account. Loading auth-ui.");

                    // The login window is a WPF window, so it is created on the UI thread. The
                    // account is the given binding, else the message's.
                    var result = await AuthenticateInDialog((binding ?? message?.Binding)?.PortalUser, (binding ?? message?.Binding)?.PortalGuid.ToString()) != null;

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel()
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return result;
                });
            }
            else
            {
                logger.Debug("User changed selection or closed inspector.");
                token.ThrowIfCancellationRequested(); //<---- throw OperationCancelled Exception
            }
            // Reached only if Accept had not completed and the token was not cancelled.
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return false;
        }
        /// <summary>
        /// Hosts the login in a modal 800 by 800 PageDialog centred on the active window. On
        /// Loaded, AuthenticateUser runs on a pool thread with the dialog as its pane, then closes
        /// the dialog. ShowDialog blocks inside the runner call until the dialog closes, so
        /// isAuthenticated holds the login result when it is returned. A dialog the user closes
        /// before the login finishes returns false.
        /// </summary>
        public static async Task<bool> ShowAuthUiInDialog(Binding binding, CancellationToken token)
        {
            var performanceLogging = new PerformanceLogging();
            // Written by the task started on Loaded and read after ShowDialog returns.
            bool isAuthenticated = false;

            PageDialog dialog = null;
            await AddinModule.CurrentInstance.Runner.Run(() => {
                dialog = new PageDialog(null);
                dialog.Width = 800;
                dialog.Height = 800;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.SetOwnerToActiveWindow();
            });

            // With a binding, a missing BaseUrl is filled from the portal's MessageService URL and
            // saved before the dialog opens; the portal information is fetched even when BaseUrl
            // is already set.
            if (binding != null)
            {
                var portalGuid = AddinModule.CurrentInstance.Sessions
                    .GetSessionFromBinding(binding)
                    .PortalGuid;

                var portalInfo = (await DirectoryClient.Instance.GetPortalInformation(portalGuid, token, true)).Item2;
                if (binding.BaseUrl == null)
                {
                    binding.BaseUrl = portalInfo.Urls[ServiceUrlType.MessageService];
                    await AddinModule.CurrentInstance.Runner.Run(() => {
                        SecureAccountBinding.Save();
                    });
                }
            }

            logger.Info("Starting Auth-UI dialog.");
            await AddinModule.CurrentInstance.Runner.Run(() => {
                dialog.Loaded += (s, a) =>
                {
                    _ = Task.Run(async () =>
                    {
                        // The auth-ui stopwatch restarts as this login begins, as it does before
                        // the interactive login in SetupAutoAuthenticationUi.
                        AddinModule.CurrentInstance.AuthUiStopwatch.Restart();

                        // No message is passed, so AuthenticateUser changes no message state,
                        // never resends mail, and uses this dialog as its pane.
                        isAuthenticated = await AccountAuthentication.AuthenticateUser(null, binding, token, dialog);
                        await AddinModule.CurrentInstance.Runner.Run(() => {
                            // Closing the dialog on the runner ends the ShowDialog call below.
                            dialog.Close();
                        });
                    });
                };

                dialog.ShowDialog();
            });

            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return isAuthenticated;
        }
    }
}
