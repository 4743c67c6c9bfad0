/*
 * Opens the message in the web app. It takes a fresh session GUID from the session tied to the
 * message's binding and launches a browser at the message URI built from the webmail link and that
 * GUID.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    public class ShowInWebAppCommand : AsyncCommand
    {
        private readonly SecureMessageViewModel vm;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ShowInWebAppCommand(SecureMessageViewModel vm)
        {
            this.vm = vm;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            // Without a binding there is no session or settings to build the link from, so it only
            // logs.
            var binding = vm?.Binding;
            if (binding == null) {
                logger.Error("SecureMessage does not have a binding. Can't show in web app.");
                return;
            }


            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
            try
            {
                var newSessionGuid = await session.GetNewSessionGuid();
                var settings = binding.ServiceSettings;
                // Format "D" gives the hyphenated 8-4-4-4-12 GUID form.
                COlUtils.OpenBrowser(vm.GetMessageUri(settings.WebmailLink, newSessionGuid.ToString("D")));
            }
            catch (SecMsg.ClientLib.SecureMessagingServicesException ex)
            {
                // Only service error code "811" leads to re-authentication; other service errors
                // are rethrown. After a successful login the whole method runs again, so another
                // "811" starts another round.
                if (ex.Response.ErrorCode == "811")
                {
                    AddinModule.CurrentInstance.AuthUiStopwatch.Restart();
                    var p = await AccountAuthentication.AuthenticateUser(vm, null, vm.Token);

                    if (p)
                        await OnExecuteAsync(arg);
                    else
                        logger.Info("Attempted to re-authenticate for show in web but user either switched messages or didn't log in.");
                } else
                    throw;
            }
            
        }
    }
}
