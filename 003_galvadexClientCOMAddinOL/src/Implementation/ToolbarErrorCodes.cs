namespace galvadex.Client.COMAddin.OL.Implementation
{
    /// <summary>
    /// Error codes the add-in raises itself (MessageRetrieverException, BindingException, view
    /// model ErrorCode). They key the same handler tables as the service's codes
    /// (WpfPelleMexControlErrorHandler, SendingErrorHandler), so they lie in a range of their own,
    /// above every service code the tables name. The two AuthFail codes are the service's own:
    /// AccountAuthentication compares them with the code of a failed request.
    /// </summary>
    public static class ToolbarErrorCodes
    {
        /// <summary>Service code 811: the session token was refused; a new session token is needed.</summary>
        public const int AuthFailInvalidTokenUseNewToken = 811;

        /// <summary>Service code 800: the authentication data expired; the account must authenticate again.</summary>
        public const int AuthFailInvalidTokenReAuthenticate = 800;

        /// <summary>The message was sent already.</summary>
        public const int AlreadySent = 9001;

        /// <summary>The service is older than the add-in supports.</summary>
        public const int ServiceOutdated = 9002;

        /// <summary>A message cannot be read before its account is activated.</summary>
        public const int CannotRetrievePreActivation = 9003;

        /// <summary>A message cannot be read while its account's registration is pending.</summary>
        public const int CannotRetrievePendingRegistration = 9004;

        /// <summary>A message cannot be read with a blocked activation.</summary>
        public const int CannotRetrieveBlockedActivation = 9005;

        /// <summary>The account binding is blocked.</summary>
        public const int BindingBlocked = 9010;

        /// <summary>The user left the log-in, activation or registration before it completed.</summary>
        public const int BindingUserCancelled = 9011;

        /// <summary>No activated account fits the message.</summary>
        public const int BindingNotActivated = 9012;

        /// <summary>The account is not registered yet.</summary>
        public const int BindingNotRegistered = 9013;

        /// <summary>The account's session expired.</summary>
        public const int BindingSessionExpired = 9014;

        /// <summary>The account binding was deleted.</summary>
        public const int BindingDeleted = 9015;

        /// <summary>A request to the service timed out.</summary>
        public const int TimedOut = 9020;
    }
}
