// Part of the stand-in for the secure messaging service: the add-in's account, settings and support calls.
using System;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    public static class SupportRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;

            // The link of the confirmation e-mail: the token becomes a session of the now active user.
            host.Handle<ConfirmRegistration>(r =>
            {
                lock (state)
                {
                    var user = state.RedeemRegistrationToken(((ConfirmRegistration)r.Dto).RegistrationConfirmationToken)
                        ?? throw new ServiceError(ErrorCodes.AuthDataExpired, "The registration confirmation is not valid or has expired.");
                    r.Session = state.OpenSession(user);
                    return new ConfirmRegistrationResponse { SessionToken = r.Session.Token };
                }
            }, true);

            // Mails a new confirmation to an account still waiting for it.
            host.Handle<ResendRegistrationConfirmation>(r =>
            {
                lock (state)
                {
                    var user = state.FindUser(((ResendRegistrationConfirmation)r.Dto).EmailAddress ?? "");
                    if (user == null || !user.Pending)
                        throw new ServiceError(ErrorCodes.InvalidRequest, "No registration is waiting for this address.");
                    state.IssueRegistrationToken(user);
                    return new ResendRegistrationConfirmationResponse();
                }
            }, true);
        }
    }
}
