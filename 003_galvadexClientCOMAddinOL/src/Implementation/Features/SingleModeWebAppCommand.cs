/*
 * Opens a page of the web app in a browser window for one secure account. On execution it takes
 * the command's Binding, or the default binding when none is set, and gets a new session GUID. It
 * builds a URI from the account's web-app link, that GUID, the sm=1 parameter and Path as the
 * fragment. Failures are logged, together with the URI built so far and Path, and are not
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    using System.Threading;
    using client.OL.OutlookToolbar.Wpf;
    using Extensions;
    using SecMsg.ClientLib;

    public class SingleModeWebAppCommand : AsyncCommand
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public string Path { get; set; }
        public string Title { get; set; }

        public Implementation.Accounts.SecureAccountBinding Binding { get; set; }

        public override async Task OnExecuteAsync(object arg)
        {
            // Starts empty, so a failure before the URI is built logs an empty link.
            var uri = "";
            try
            {
                var binding = Binding ?? Implementation.Accounts.SecureAccountBinding.Default;
               

                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                
               
                // Each execution asks for a new session GUID, so every opened link carries its own
                // token.
                var sessionGuid = await  session.GetNewSessionGuid(CancellationToken.None);
                var webAppLink = binding.ServiceSettings.WebAppLink;
                var client = await session.GetClient(true, false);
               
                if (client.Status.TestApiVersion(6, 5))
                {
                    // The :D format writes the GUID in its hyphenated 36-character form, and Path
                    // goes after '#' as the page fragment.
                    uri = $"{webAppLink}?t={sessionGuid:D}&sm=1#{Path}";
                }
                else
                {
                    uri =
                        $"{webAppLink}?t={sessionGuid:D}&sm=1#{Path}";
                }

                // Title is passed along with the URI for the browser window.
                await COlUtils.OpenBrowser(uri, Title);
            }
            catch (Exception e)
            {
                logger.Error(e, "Link failed: "+uri+ ". Path:"+Path);
            }
        }


    }
}
