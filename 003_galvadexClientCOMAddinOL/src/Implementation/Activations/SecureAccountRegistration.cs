/*
 * Handles account registration confirmation and the panes shown around it. ConfirmRegistration is
 * an extension on the confirmation info. It finds the stored binding for the same portal and user.
 * If that binding isn't activated yet, it sends the confirmation token to the server, and a
 * returned session token marks the binding registered, activated and unblocked. The two Show
 * methods only build a page and push it onto a content pane: a completion message, or an
 * expired-confirmation page whose button posts a resend request.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Views;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Panes;
using NLog;
using RestSharp;
using SecMsg.ClientLib;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    using SecureMessagingRestClient = SecMsg.ClientLib.SecureMessagingRestClient;
    using Resources = torvelia.Client.ToolbarUi.Resources;

    public static class SecureAccountRegistration
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static async Task<SecureAccountBinding> ConfirmRegistration(this RegistrationConfirmationInfo info)
        {
            // Both the portal GUID and the portal user must match; if several bindings match, the
            // first one in All is used.
            var binding = SecureAccountBinding.All.FirstOrDefault(b => b.PortalGuid == info.PortalGuid && b.PortalUser == info.PortalUser);

            // FirstOrDefault returns null when no binding matches, so an email for an unknown
            // account returns null without sending a request.
            if (binding != null && !binding.IsActivated)
            {
                logger.Info("Binding isn't activated. User selected a registration confirmation email.");
                // The client comes from the session tied to this binding, so the PUT is sent under
                // that account's session.
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                var client = await session.GetClient(true, false);
                var restResult = await client.ExecuteTaskAsync(new SecureMessaging.Messaging.API.ServiceModel.Services.ConfirmRegistration
                {
                    RegistrationConfirmationToken = info.ConfirmationKey,
                }, Method.PUT, System.Threading.CancellationToken.None, null);

                // A non-null session token is the only success test. Any other response is handed
                // to ThrowIfErrors with its status.
                var sessionToken = restResult.Response.SessionToken;
                if (sessionToken != null)
                {
                    // Success.
                    binding.SessionToken = sessionToken;
                    // The auth token request comes after the session token is stored but before
                    // the flags are set. If it throws, the binding keeps the new session token but
                    // stays not activated.
                    await client.GetAuthToken(System.Threading.CancellationToken.None);
                    binding.IsRegistered = true;
                    binding.IsActivated = true;
                    // Clearing IsBlocked here means a confirmed registration also lifts a block on
                    // the binding.
                    binding.IsBlocked = false;
                }
                else
                {
                    // Fail. Throw an exception.
                    SecureMessagingRestClient.ThrowIfErrors(restResult.Response.ResponseStatus, restResult.Response, null);
                }
            }

            // The same binding object that was found is returned, or null when none matched.
            return binding;
        }

        public static void ShowRegistrationComplete(MessageContentPaneForm contentPane, string portalName, string portalUser)
        {
            // A missing pane makes this a no-op, with no error.
            if (contentPane == null) return;

            // The resource text is formatted with portalName as the first argument and portalUser
            // as the second.
            var confirm = string.Format(
                Resources.SecMsgResources.Instance[Resources.SecMsgAddinResourceKey.PelleMex.COlUIHandlerMessage.RegistrationCompleteMessage],
                portalName, portalUser);
            var view = new torvelia.Client.ToolbarUi.Views.ContentViews.Pages.SimpleHtmlMessagePage();
            var viewModel = new torvelia.Client.ToolbarUi.ViewModels.SimpleHtmlPageViewModel();
            viewModel.Html = confirm;
            view.DataContext = viewModel;

            contentPane.Push(view, false);
        }

        /// <summary>
        /// Shows the expired-confirmation page. Its only button asks the server to resend the
        /// confirmation email, to the session's user when no confirmation key is known.
        /// </summary>
        public static void ShowRegistrationResend(MessageContentPaneForm contentPane, SecMsg.ClientLib.Session session, RegistrationConfirmationInfo regInfo)
        {
            var view = new torvelia.Client.ToolbarUi.Dialogs.Pages.MessagePage();
            var msg = new torvelia.Client.ToolbarUi.Message
            {
                Title = Resources.SecMsgResources.Instance[Resources.SecMsgAddinResourceKey.Registration.ConfirmationExpired.Title],
                Body = Resources.SecMsgResources.Instance[Resources.SecMsgAddinResourceKey.Registration.ConfirmationExpired.Body],
                ConfirmButtonText = Resources.SecMsgResources.Instance[Resources.SecMsgAddinResourceKey.Registration.ConfirmationExpired.ButtonText],
                IsCancelVisible = false,
                IsAlternateVisible = false,
            };
            msg.ConfirmCommand = new galvadex.client.OL.OutlookToolbar.Wpf.ActionCommand(() =>
            {
                // Result blocks the command until the resend request finishes, so the body below
                // changes only after the server call completes. A failed task raises from Result,
                // and then the page is left as it was.
                _ = session.GetClientSync().ExecuteTaskAsync(new SecureMessaging.Messaging.API.ServiceModel.Services.ResendRegistrationConfirmation
                {
                    EmailAddress = regInfo?.PortalUser ?? session.Email,
                    RegistrationConfirmationToken = regInfo?.ConfirmationKey
                }, Method.POST, System.Threading.CancellationToken.None, null).Result;
                msg.Body = Resources.SecMsgResources.Instance[Resources.SecMsgAddinResourceKey.Registration.ConfirmationExpired.Body2];
                // Hiding the confirm button after one resend keeps the request from being sent
                // again from this page.
                msg.IsConfirmVisible = false;
            });
            view.DataContext = msg;

            contentPane.Push(view, false);
        }
    }
}
