namespace SecMsg.Common.ErrorCodes
{
    /// <summary>
    /// Error codes as SecureMessagingRestClient.GetErrorCode reads them from a ResponseStatus.
    /// </summary>
    public static class SecMsgErrorCode
    {
        /// <summary>
        /// An empty (or non-numeric) ErrorCode: the call succeeded.
        /// </summary>
        public const int Success = 0;
    }
}
