/*
 * Builds the account view models for the add-in's UI from secure account bindings, and reads typed
 * data contexts. Each PenInformation is returned or listed at once with the locally known fields.
 * PortalInformationRetriever then fills in portal details on a background task, so callers get
 * objects that are completed after creation.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Properties;
using galvadex.Client.COMAddin.OL.ViewModels;
using NLog;
using SecMsg.ClientLib;
using System;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class ViewModelExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>The element's data context as the view model type, null when it is another.</summary>
        public static T GetVm<T>(this System.Windows.FrameworkElement element) where T : class
        {
            return element.DataContext as T;
        }

        public static PenInformation ToViewModel(this SecureAccountBinding binding)
        {
            // A binding with no session in the add-in's session manager produces no view model.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
            if (session == null)
            {
                return null;
            }

            // PenGuid uses the "D" format, the hyphenated form
            // xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
            var pi = new PenInformation
            {
                AccountEmailAddress = binding.PortalUser,
                PenGuid = binding.PortalGuid.ToString("D")
            };

            // Not awaited, so pi is returned before the portal info arrives. A null client is
            // passed, and retrieval errors are only logged.
            Task.Run(async () =>
            {
                try
                {
                    await PortalInformationRetriever.RetrievePortalInfo(pi, null, binding, session, System.Threading.CancellationToken.None);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });

            return pi;
        }

        public static AccountsList Create()
        {
            var list = new AccountsList();

            // Only activated bindings are listed. Status holds the enum member name, e2asBlocked
            // or e2asAllowed, chosen by the binding's blocked flag.
            foreach (var binding in SecureAccountBinding.Activated)
            {
                var pi = new PenInformation
                {
                    AccountEmailAddress = binding.PortalUser,
                    PenGuid = binding.PortalGuid.ToString("D"),
                    PortalUserServiceGuid = binding.PortalUserServiceGuid,
                    Binding = binding,
                    Status = binding.IsBlocked ? EMail2ActStatus.e2asBlocked.ToString() : EMail2ActStatus.e2asAllowed.ToString()
                };
                list.Activations.Add(pi);

                Task.Run(async () =>
                {
                    // The session and its client are resolved inside the background task, so
                    // Create returns without waiting for either.
                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                    var client = await session.GetClient(true, false);
                    PortalInformationRetriever.RetrievePortalInfo(pi, client, binding, session, System.Threading.CancellationToken.None);
                });
            }

            // Every command except ClearSmtpCacheCommand is given the list itself.
            list.DeleteCommand = new DeleteAccountCommand(list);
            list.ClearSmtpListCommand = new ClearSmtpCacheCommand();
            list.BlockCommand = new BlockAccountCommand(list);
            list.SetDefaultCommand = new SetDefaultAccountCommand(list);
            list.LogoutCommand = new LogoutCommand(list);

            return list;
        }

        public static RegistrationViewModel CreateDummyRegistrationViewModel()
        {
            // Uses fixed inputs: the default pen icon converted twice into separate image sources,
            // the trust-level text and brush for the same arguments, and the secure email resource
            // text.
            return new RegistrationViewModel(Toolbar.defaultPenIcon32x.ToImageSource(), Toolbar.defaultPenIcon32x.ToImageSource(), TrustLevel.GetText(10, true),
                TrustLevel.GetBrush(10, true), SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.SecureEmail]);
        }
    }
}
