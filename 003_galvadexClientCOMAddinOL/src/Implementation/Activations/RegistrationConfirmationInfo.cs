using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    /// <summary>
    /// What a registration confirmation e-mail carries: the account (portal and user) and the
    /// token the service exchanges for a session.
    /// </summary>
    public class RegistrationConfirmationInfo
    {
        public Guid PortalGuid { get; set; }
        public string PortalUser { get; set; }
        public string ConfirmationKey { get; set; }
    }
}
