// Part of the stand-in for the secure messaging service: reading: messages, tracking, recall, attachment and download-all data, signatures.
using System;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    public static class ReadingRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;
        }
    }
}
