/*
 * Reactivates a blocked account from a secure message and then refreshes its mail. OnExecuteAsync
 * calls Activate, which only acts when the binding is blocked and counts a non-null token from the
 * authentication dialog as success. After success, the command stores the binding on the pen
 * information and retrieves all messages for that portal user and GUID.
 */
using System;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Views;
using torvelia.Client.ToolbarUi.Views.ContentViews;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using SecMsg.Common.ErrorCodes;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using SecMsg.Common;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    public class UnblockActivationCommand : AsyncCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        SecureMessageViewModel message;
        /// <summary>
        /// The message is dereferenced at the start of execution, so it must not be null.
        /// </summary>
        public UnblockActivationCommand(SecureMessageViewModel message)
        {
            this.message = message;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            var selectedPen = message.PenInfo;
            var firstName = message?.PenInfo?.AccountFirstName;
            var lastName = message?.PenInfo?.AccountLastName;
            if (await Activate(selectedPen, firstName, lastName))
            {
                IAccountBinding binding = null;

                // This is the same fallback as in Activate, so the account that was just
                // authenticated is the one refreshed.
                binding = selectedPen?.Binding ?? message.Binding;

                if (binding != null)
                {
                    if (selectedPen != null)
                    {
                        // When the pen had no binding and the message's binding was used, the pen
                        // now keeps that binding.
                        selectedPen.Binding = binding;
                    }
                    // The "D" format gives the hyphenated GUID without braces, the same text the
                    // default interpolation produces in Activate.
                    MessageRetriever.RetrieveAll(binding.PortalUser, binding.PortalGuid.ToString("D"));
                }
                else
                {
                    logger.Warn("Binding is null.");
                }
            }
        }

        protected async Task<bool> Activate(PenInformation selectedPen, string firstName, string lastName)
        {
            var binding = selectedPen?.Binding ?? message.Binding;
            var activated = false;

            // A binding that is missing or not blocked returns false, so no dialog is shown and no
            // messages are retrieved.
            if (binding != null && binding.IsBlocked)
            {
                // Activate a blocked account.

                var authToken = await AccountAuthentication.AuthenticateInDialog(binding.PortalUser, $"{binding.PortalGuid}");
                activated = (authToken != null);
            }
            return activated;
        }
    }
}
