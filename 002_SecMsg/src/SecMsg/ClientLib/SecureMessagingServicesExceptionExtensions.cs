namespace SecMsg.ClientLib
{
    public static class SecureMessagingServicesExceptionExtensions
    {
        /// <summary>
        /// The service's answer that carried the error, when it is a T; null otherwise.
        /// </summary>
        public static T GetResponse<T>(this SecureMessagingServicesException exception) where T : class
        {
            return exception?.Data as T;
        }
    }
}
