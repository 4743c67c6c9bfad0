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
        }
    }
}
