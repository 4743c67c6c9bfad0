using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using SecureMessagingServer;
using Xunit;

// The add-in keeps static state (its current module, the registry, the session manager), so test
// classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The service stand-in on a free loopback port, with the directory pointed at it, shared by
    /// the tests of the "service" collection. Each test makes its own users.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public ServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            State = new ServiceState(Guid.NewGuid());
            Host = SecureMessagingServer.Program.Create(State, port);
            Host.Start();

            SecureMessagingClient.LocalCacheRootPath = Path.Combine(Path.GetTempPath(), "secmsg-tests-" + Guid.NewGuid().ToString("N"));
            DirectoryClient.CreateInstance("Tests", "1.0");
            DirectoryClient.SetDirectoryUrl(Host.Url);
            Sessions = new SessionManager { AppName = "Tests", AppVersion = "1.0" };
        }

        public ServiceState State { get; }
        public ServiceHost Host { get; }
        public SessionManager Sessions { get; }

        /// <summary>A new user of the portal, and the account binding the add-in would hold for it.</summary>
        public BasicAccountBinding NewAccount()
        {
            var email = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            lock (State)
                State.AddUser(email, "secret");
            return new BasicAccountBinding(null) { PortalGuid = State.PortalGuid, PortalUser = email };
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
