/*
 * Exception for a suspended portal that keeps the portal's ServiceStatus in a property and also
 * writes it into the message text.
 */
using SecureMessaging.API.ServiceModel.Enumerations;
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class PortalSuspendedException : Exception
    {
        public PortalSuspendedException(ServiceStatus status): base(string.Format("The status of this portal is {0}.", status))
        {
            Status = status;
        }

        /// <summary>
        /// Status of suspended portal
        /// </summary>
        public ServiceStatus Status { get; private set; }
    }
}
