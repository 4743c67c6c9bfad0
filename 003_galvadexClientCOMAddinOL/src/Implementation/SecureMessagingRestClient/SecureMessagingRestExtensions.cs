namespace galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient
{
    using torvelia.Client.ToolbarUi;
    using torvelia.Client.ToolbarUi.Utilities;
    using galvadex.Client.COMAddin.OL.Implementation.Extensions;
    using NLog;
    using SecMsg.ClientLib;
    using SecMsg.Common.ErrorCodes;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Encapsulates a mechanism for getting established <see cref="SecureMessagingClient"/>
    /// instances for a given <see cref="SecureMessageViewModel"/>.
    /// </summary>
    public static class RestExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets a secure messaging client for the message, creating a new one if necessary.
        /// </summary>
        /// <param name="message">The message.</param>
        public static async Task< SecureMessagingClient > GetClient(
            this SecureMessageViewModel message )
        {
            // A client already attached to the message is reused without checking it.
            if ( null != message.Client )
            {
                return message.Client;
            }

            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding( message.Binding );

            if ( null == session )
            {
                // Returns null when no session matches the binding, so callers must handle a null
                // client.
                return null;
            }

            return await session.GetClient( true, false );
        }

        #region Private Helper Functions
        // Factory pattern for session tokens. Uses the GetSessionTokenSync function to 
        // create a new task. 
        private static Task<string> GetSessionToken(CActivation activation)
        {
            return Task<string>.Factory.StartNew(() => GetSessionTokenSync(activation));
        }

        // Gets the session token of the activation, or null when it has no valid session.
        private static string GetSessionTokenSync(CActivation activation)
        {
            if (!activation.hasValidSession)
            {
                // Nothing inside this try can throw, so the catch below is never reached.
                try
                {
                    return null;
                }
                catch (Exception exception)
                {
                    logger.Info(exception);
                    return null;
                }
            }

            return activation.sessionToken;
        }
        #endregion
    }

    public static class SessionCreator
    {
        /// <summary>
        /// async void: exceptions from the directory move are not observed by whoever raised the
        /// event.
        /// </summary>
        internal static async void ActivationAdded(object sender, CActivationList.ActivationAddedEventArgs e)
        {
            var cacheFolderName = string.Format("{0}-{1}", e.Activation.penGuid, e.Activation.email);
            var newPath = System.IO.Path.Combine(SecureMessagingClient.LocalCacheRootPath, cacheFolderName);
            var oldPath = System.IO.Path.Combine(SecureMessagingClient.LocalCacheRootPath, e.Activation.guid);

            // The cache folder moves from the old guid name to the penGuid-email name only once:
            // never when the new folder already exists, so existing new-format data is not
            // overwritten.
            if (!System.IO.Directory.Exists(newPath) && System.IO.Directory.Exists(oldPath))
            {
                System.IO.Directory.Move(oldPath, newPath);
            }

            // The cache object is created for the new path but not kept anywhere.
            ClientCache cache = new ClientCache(newPath);

        }
    }
}
