/*
 * Logs in or registers a secure-messaging account for a SecureAccountBinding, using the values in
 * a RegistrationViewModel, and reports the outcome through a TaskCompletionSource that callers
 * await via AsTask. In the RegisterEmailConfirm state it first checks the password confirmation
 * and the names, then posts a RegisterUser request. In any other state it calls Login on the
 * client of the binding's session. On success it marks the binding registered and activated,
 * stores the session token, saves the bindings and runs the success callback. An API error code of
 * 920 moves the view and the message into registration mode and replaces the success callback.
 */
#nullable enable

using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using NLog;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using RestSharp;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    public class LogInBindingCommand : AsyncCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private SecureAccountBinding binding;
        private Action? sucessAction;
        private RegistrationViewModel registrationView;
        private SecureMessageViewModel message;
        /// <summary>
        /// Created once per command instance, so AsTask reflects only the first outcome set; the
        /// TrySetResult calls make every later setting a no-op.
        /// </summary>
        private TaskCompletionSource<bool> taskSource = new TaskCompletionSource<bool>();

        public LogInBindingCommand(SecureAccountBinding binding, RegistrationViewModel registrationView, SecureMessageViewModel message, Action successAction)
        {
            this.binding = binding;
            this.sucessAction = successAction;
            this.registrationView = registrationView;
            this.message = message;
        }
        public Task<bool> AsTask()
        {
            return taskSource.Task;
        }
        public override async Task OnExecuteAsync(object arg)
        {
            // Validation runs before any network call and returns without completing taskSource,
            // so the awaited task stays pending while the user corrects the form and executes
            // again.
            if (registrationView.State == RegistrationState.RegisterEmailConfirm)
            {
                if (registrationView.Password != registrationView.ConfirmPassword)
                {
                    registrationView.ErrorMessage = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.ErrorMessageHtmlTemplate], $"{SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.PasswordMismatch]}");
                    // Both password fields are cleared so the user must retype them as a matching
                    // pair.
                    registrationView.Password = "";
                    registrationView.ConfirmPassword = "";
                    logger.Info("Password/Confirm fields don't match. Try again...");
                    return;
                }
                else if (String.IsNullOrWhiteSpace(registrationView.FirstName)
                    || String.IsNullOrWhiteSpace(registrationView.LastName))
                {
                    registrationView.ErrorMessage = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.ErrorMessageHtmlTemplate], $"{SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.NameMissing]}");
                    logger.Info("Missing last/first name for registration. Try again...");
                    return;
                }
            }

            // The client is awaited outside the try below, so failures while obtaining it are not
            // handled by either catch block.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
            SecureMessagingClient client = await session.GetClient();
            try
            {
                if (registrationView.State == RegistrationState.RegisterEmailConfirm)
                {
                    SecureMessagingClientResult<RegisterUserResponse> response = null;
                    try
                    {
                        response = await client.ExecuteTaskAsync(
                            new RegisterUser
                            {
                                EmailAddress = registrationView.EmailAddress,
                                FirstName = registrationView.FirstName,
                                LastName = registrationView.LastName,
                                Password = registrationView.Password
                            }, Method.POST, CancellationToken.None);

                    }
                    catch (SecureMessagingServicesException ex)
                    {
                        // The pane is looked up before the error code is checked, and it is used
                        // only on the pending path.
                        var contentPane = MessageContentPaneForm.ActiveContentPane();
                        // A missing or non-numeric ErrorCode is not treated as a pending account.
                        if (int.TryParse(ex.Response?.ErrorCode, out var pendingCode) && pendingCode == 804)
                        {
                            var model = new SimpleHtmlPageViewModel();
                            model.Html = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.RegistrationPending], registrationView.PortalName, registrationView.EmailAddress);
                            var page = new SimpleHtmlMessagePage();
                            page.DataContext = model;
                            contentPane.Push(page);
                            // For example, ErrorCode "804" pushes the pending page here, and the
                            // rethrow below then reaches the outer catch, which parses 804, finds
                            // it is not 920, and logs it as an unexpected API error.
                            taskSource.TrySetResult(false);
                        }
                        logger.Error($"Account is already pending.");
                        taskSource.TrySetResult(false);
                        // Rethrowing sends every registration API error to the outer catch, which
                        // decides by the same ErrorCode.
                        throw;
                    }

                    // A response without a session token completes the task with false and leaves
                    // the binding unchanged.
                    var sessionToken = response?.Response?.SessionToken;
                    if (sessionToken != null)
                    {
                        binding.IsRegistered = true;
                        binding.IsActivated = true;
                        binding.IsBlocked = false;
                        binding.SessionToken = sessionToken;
                        // Add is followed by Save so the updated binding is persisted right away,
                        // not only kept in memory.
                        SecureAccountBinding.Add(binding);
                        SecureAccountBinding.Save();
                        sucessAction();
                        taskSource.TrySetResult(true);
                        return;
                    }
                    else
                    {
                        taskSource.TrySetResult(false);
                    }
                }

                else if (await client.Login(registrationView.EmailAddress, registrationView.Password, CancellationToken.None))
                {
                    // GetAuthToken runs only when Login produced a session token; the task
                    // completes with true here, before the binding is updated in the delegate
                    // below.
                    if (client.SessionToken != null)
                    {
                        await client.GetAuthToken(CancellationToken.None);
                        taskSource.TrySetResult(true);
                    }

                    // Runner.Run marshals the binding update onto the Outlook UI thread; the flags
                    // are set even when no token came back, and only the callback depends on the
                    // token.
                    await AddinModule.CurrentInstance.Runner.Run(delegate
                    {
                        binding.SessionToken = client.SessionToken;
                        binding.IsActivated = true;
                        binding.IsRegistered = true;
                        SecureAccountBinding.Add(binding);
                        SecureAccountBinding.Save();

                        if (client.SessionToken != null)
                        {
                            taskSource.TrySetResult(true);

                            sucessAction();
                        }
                        else
                        {
                            taskSource.TrySetResult(false);
                        }
                    });
                }
                else
                {
                    // Login returned false without throwing, so the user sees the generic failure
                    // message and the task completes with false.
                    registrationView.ErrorMessage = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.ErrorMessageHtmlTemplate], $"{SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.Failed]}");
                    taskSource.TrySetResult(false);
                }
            }

            catch (SecureMessagingServicesException ex)
            {
                // Reached both by errors rethrown from RegisterUser and by exceptions from Login
                // or GetAuthToken.
                var error_code = ex.Response?.ErrorCode;
                int error_code_int = 0;
                // A missing or non-numeric code completes the task with false and rethrows to the
                // caller.
                if (!int.TryParse(error_code, out error_code_int))
                {
                    taskSource.TrySetResult(false); throw;
                }
                else if (error_code_int == 920) //email not found
                {
                    logger.Info("User tried to log in but they are not even registered. Switching to registration view.");

                    registrationView.Password = string.Empty;
                    registrationView.ConfirmPassword = string.Empty;
                    // Setting the state to RegisterEmailConfirm makes the next execution of this
                    // command take the validation and RegisterUser path.
                    registrationView.State = RegistrationState.RegisterEmailConfirm;

                    message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.Register];
                    message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.RegistrationInfoMessage];
                    message.ShowRetryButton = false;
                    message.ShowLogInButton = false;
                    message.IsColourMode = true;
                    message.BackgroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 134, 0));
                    message.SetError();

                    // The replacement callback runs after a later successful registration by this
                    // same instance; it retrieves the portal's messages and shows the pending page
                    // in the active window's pane.
                    this.sucessAction = delegate
                    {
                        AddinModule.CurrentInstance.Runner.Run(delegate
                        {
                            MessageContentPaneForm? contentPane = null;

                            using (CComContainer cc = new CComContainer())
                            {
                                var activeWindow = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow());
                                contentPane = AddinModule.CurrentInstance.GetContentPane(activeWindow);
                            }
                            MessageRetriever.RetrieveAll(binding.PortalUser, binding.PortalGuid.ToString("D"));

                            var model = new SimpleHtmlPageViewModel();
                            model.Html = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.RegistrationPending], registrationView.PortalName, registrationView.EmailAddress);
                            var page = new SimpleHtmlMessagePage();
                            page.DataContext = model;
                            contentPane.Push(page);
                        });
                    };

                }
                else
                {
                    // Other numeric codes are logged and complete the task with false without
                    // being rethrown.
                    logger.Error(ex, "Unexpected API error");
                    taskSource.TrySetResult(false);
                }
            }
        }
    }
}
