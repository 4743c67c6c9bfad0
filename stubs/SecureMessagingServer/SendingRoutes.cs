// Part of the stand-in for the secure messaging service: message sending: saving, linking attachments, sending, extensions, invites and challenge-response codes.
using System;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    public static class SendingRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;
        }
    }
}
