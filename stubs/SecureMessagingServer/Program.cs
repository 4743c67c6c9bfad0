// Stand-in for the secure messaging service and its directory service. Start:
//   mono SecureMessagingServer.exe PORT [--portal GUID] [--user EMAIL:PASSWORD]... [--sso-user EMAIL:PASSWORD]...
//                                       [--mfa-user EMAIL:PASSWORD]... [--session-minutes N]
//                                       [--setting NAME=VALUE]... [--feature-flag NAME]... [--sends-notifications BOOL]
using System;
using System.Threading;

namespace SecureMessagingServer
{
    public static class Program
    {
        /// <summary>Builds the service with every route it answers.</summary>
        public static ServiceHost Create(ServiceState state, int port)
        {
            var host = new ServiceHost(state, port);
            AccountRoutes.Register(host);
            AttachmentRoutes.Register(host);
            SendingRoutes.Register(host);
            ReadingRoutes.Register(host);
            SupportRoutes.Register(host);
            return host;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: SecureMessagingServer PORT [--portal GUID] [--user EMAIL:PASSWORD]... [--sso-user EMAIL:PASSWORD]... [--mfa-user EMAIL:PASSWORD]... [--session-minutes N] [--setting NAME=VALUE]... [--feature-flag NAME]... [--sends-notifications BOOL]");
                return 2;
            }

            var portal = Guid.NewGuid();
            for (int i = 1; i + 1 < args.Length; i += 2)
                if (args[i] == "--portal")
                    portal = Guid.Parse(args[i + 1]);

            var state = new ServiceState(portal);
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--portal":
                        break;
                    case "--user":
                    case "--sso-user":
                    case "--mfa-user":
                        var colon = value.IndexOf(':');
                        var user = state.AddUser(value.Substring(0, colon), value.Substring(colon + 1));
                        user.Sso = args[i] == "--sso-user";
                        user.Mfa = args[i] == "--mfa-user";
                        break;
                    case "--session-minutes":
                        state.SessionLifetime = TimeSpan.FromMinutes(double.Parse(value));
                        break;
                    case "--setting":
                        var equals = value.IndexOf('=');
                        state.SetServiceSetting(value.Substring(0, equals), value.Substring(equals + 1));
                        break;
                    case "--feature-flag":
                        state.FeatureFlags.Add(value);
                        break;
                    case "--sends-notifications":
                        state.SendsNotifications = bool.Parse(value);
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            using (var host = Create(state, port))
            {
                host.Start();
                Console.WriteLine($"Secure messaging service stand-in on {host.Url}, portal {portal:D}, {state.Users.Count} user(s).");
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
