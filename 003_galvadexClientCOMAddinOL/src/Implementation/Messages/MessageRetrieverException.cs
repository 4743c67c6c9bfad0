/*
 * An exception carrying a numeric error code set at construction, plus pen info that code in the
 * same assembly can attach afterwards.
 */
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    class MessageRetrieverException : Exception
    {
        #region Public properties
        public int ErrorCode { get; private set; }
        public CAuthPenInfo PenInfo { get; internal set; }
        #endregion
        #region Constructors
        public MessageRetrieverException(int errCode)
        {
            this.ErrorCode = errCode;
        }
        #endregion
    }
}
