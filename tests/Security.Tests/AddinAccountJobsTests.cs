/*
 * Runs the add-in's account code against the shared service fixture. Each test makes a fresh
 * portal user and binding, changes the service's state under its lock when it needs a setting or
 * an expired session, and then checks what the add-in produced. Private members are reached by
 * reflection. Tests that change service-wide settings put them back in finally blocks, because
 * other classes in the "service" collection share that state. Registry tests wrap the add-in's key
 * in NoPreferencesYet, so the key is put back after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.Update;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.ViewModels;
using Microsoft.Win32;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The add-in's account jobs (log-in and registration, preferences, the update check, the
    /// ribbon's buttons) entered below their WPF windows, against the service stand-in. Under Mono,
    /// Outlook's creation of AddinModule stops in a field initializer (NewCommand names WPF), so
    /// the module is made without its constructor and given what the constructor and
    /// AddinStartupComplete give these paths: the sessions and the general cache.
    /// </summary>
    [Collection("service")]
    public class AddinAccountJobsTests
    {
        /// <summary>
        /// This lock is static because xUnit creates a new test class object for each test. Only
        /// the first constructor to pass the CurrentInstance check installs a module, and later
        /// ones return at once.
        /// </summary>
        private static readonly object moduleLock = new object();
        private readonly ServiceFixture service;

        public AddinAccountJobsTests(ServiceFixture service)
        {
            this.service = service;
            lock (moduleLock)
            {
                if (AddinModule.CurrentInstance != null)
                    return;
                // GetUninitializedObject skips the constructor and every field initializer, so all
                // the module's fields start null or zero. Only what the next three lines set is
                // available to the code under test.
                var module = (AddinModule)FormatterServices.GetUninitializedObject(typeof(AddinModule));
                // Sets the base class's private static currentInstance field by reflection. The
                // MFA test later reads the module back through AddinModule.CurrentInstance.
                typeof(ADXAddinModule).GetField("currentInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, module);
                typeof(AddinModule).GetProperty("Sessions").SetValue(module, service.Sessions);
                // The general cache goes in a new uniquely named temp folder, so it starts empty.
                typeof(AddinModule).GetProperty("GeneralCache").SetValue(module, new ApplicationPersistantCache(Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"))));
            }
        }

        /// <summary>A user of the portal and the add-in's binding for it, logged in when asked.</summary>
        async Task<(SecureAccountBinding binding, SecureMessagingClient client)> Account(bool pending = false, bool logIn = true)
        {
            // Eight hex digits of a new GUID keep each address unique, so tests sharing the
            // fixture's state never meet each other's users.
            var email = "addin-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The routes lock this same state object while serving requests, so direct changes
            // take the lock too.
            lock (service.State)
                service.State.AddUser(email, "secret", pending);
            // IsActivated is the inverse of the pending flag, so a pending user gets a binding
            // that is not yet activated.
            var binding = new SecureAccountBinding { PortalGuid = service.State.PortalGuid, PortalUser = email, IsActivated = !pending };
            SecureAccountBinding.Add(binding);
            // The session is built around a delegate that returns this binding, and its client is
            // the one the test logs in with and returns.
            var client = await service.Sessions.GetSessionFromBinding(() => binding).GetClient();
            if (logIn)
                Assert.True(await client.Login(email, "secret", CancellationToken.None));
            return (binding, client);
        }

        [Fact]
        public async Task ConfirmsTheRegistrationFromTheMailedTokenOnlyOnce()
        {
            var (binding, _) = await Account(pending: true, logIn: false);
            string token;
            // The token is issued directly on the state, as the resend route does, which also
            // records a RegistrationMail; the returned token becomes the info's ConfirmationKey.
            lock (service.State)
                token = service.State.IssueRegistrationToken(service.State.FindUser(binding.PortalUser));
            var info = new RegistrationConfirmationInfo { PortalGuid = binding.PortalGuid, PortalUser = binding.PortalUser, ConfirmationKey = token };

            // The same binding object comes back, updated in place. On the service side,
            // RedeemRegistrationToken has cleared the user's pending flag, which the next lines
            // check along with the binding's new auth token.
            Assert.Same(binding, await info.ConfirmRegistration());
            Assert.True(binding.IsActivated && binding.IsRegistered);
            Assert.NotNull(binding.AuthToken);
            Assert.False(service.State.FindUser(binding.PortalUser).Pending);

            // A used (or expired) token is refused with 800, which the pane answers with the resend page.
            binding.IsActivated = false;
            // RedeemRegistrationToken removed the token on first use, so the second call finds it
            // unknown. The route then throws ErrorCodes.AuthDataExpired, which the client raises
            // as a SecureMessagingServicesException.
            var refused = await Assert.ThrowsAnyAsync<SecureMessagingServicesException>(() => info.ConfirmRegistration());
            Assert.Equal("800", refused.Response.ErrorCode);
            // IsActivated was cleared before the retry, so this shows that a refused confirmation
            // does not set it again.
            Assert.False(binding.IsActivated);
        }

        [Fact]
        public async Task DropsAnAuthTokenTheServiceRefusesWhenTheSessionExpires()
        {
            var (binding, client) = await Account(logIn: false);
            // Keeps the alias collection from before log-in. The loop below waits until the
            // reference changes, for at most 50 polls of 100 ms, about five seconds.
            var aliases = binding.Aliases;
            Assert.True(await client.Login(binding.PortalUser, "secret", CancellationToken.None));
            AccountAuthentication.SetupAutoAuthenticationOnly(client, CancellationToken.None);
            // The log-in's settings change loads the aliases in the background on this session; let it end first.
            for (int i = 0; i < 50 && binding.Aliases == aliases; i++)
                await Task.Delay(100);

            // The session is expired on the service and the binding gets an auth token the service
            // does not know, so the next request cannot be authorized as it stands.
            lock (service.State)
                service.State.FindSession(binding.SessionToken).Expires = DateTime.UtcNow;
            binding.AuthToken = "refused";
            // With no UI to log in again, the request is answered from the cache.
            Assert.Equal(binding.PortalUser, (await client.ExecuteTaskAsync(new GetUserSettings(), CancellationToken.None, bypassCache: true)).Response.EmailAddress);
            // The refused auth token is cleared from the binding rather than kept for later
            // requests.
            Assert.Null(binding.AuthToken);
        }

        [Fact]
        public async Task MfaButtonShowsForAUserWithMfa()
        {
            // EnableMfa is a service-wide setting on the shared state. It is switched on only
            // around log-in and the settings load, and switched off in finally even if they fail.
            lock (service.State)
                service.State.SetServiceSetting("EnableMfa", "true");
            var (binding, client) = await Account(logIn: false);
            lock (service.State)
                service.State.FindUser(binding.PortalUser).Mfa = true;
            try
            {
                Assert.True(await client.Login(binding.PortalUser, "secret", CancellationToken.None));
                await SecureAccountBinding.LoadSettingsAndAliases(binding, true);
            }
            finally
            {
                lock (service.State)
                    service.State.SetServiceSetting("EnableMfa", "false");
            }

            // IsAccountMfaAvailable is a private instance method, so it is found by reflection and
            // invoked on the module the constructor installed, with the loaded binding.
            var available = typeof(AddinModule).GetMethod("IsAccountMfaAvailable", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)available.Invoke(AddinModule.CurrentInstance, new object[] { binding }));
        }

        /// <summary>
        /// The add-in's registry key as a first start leaves it: no preferences yet. Disposing puts
        /// the key back as it was.
        /// </summary>
        sealed class NoPreferencesYet : IDisposable
        {
            /// <summary>
            /// Every value found under the add-in's home key, each with its key path, as read
            /// before the test.
            /// </summary>
            readonly List<(string Key, string Name, object Value)> values = new List<(string, string, object)>();
            /// <summary>
            /// Key paths with parents before children, because Keep records a key before it
            /// recurses into the subkeys. Dispose recreates them in this order.
            /// </summary>
            readonly List<string> keys = new List<string>();

            public NoPreferencesYet()
            {
                // The snapshot is taken before CreateCUKey, so if home did not exist, nothing is
                // recorded and Dispose leaves it deleted.
                Keep(CRegistry.registryHome);
                CRegistry.CreateCUKey();
                using (var home = Registry.CurrentUser.OpenSubKey(CRegistry.registryHome, true))
                    home.DeleteSubKeyTree("Preferences", false);
            }

            void Keep(string path)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key == null)
                        return;
                    keys.Add(path);
                    // AddRange enumerates the Select inside the using block, while the key is
                    // still open.
                    values.AddRange(key.GetValueNames().Select(name => (path, name, key.GetValue(name))));
                    foreach (var sub in key.GetSubKeyNames())
                        Keep(path + "\\" + sub);
                }
            }

            public void Dispose()
            {
                // Deletes the whole home tree and then rebuilds it from the snapshot: keys first,
                // so that each value's key exists when it is opened for writing.
                Registry.CurrentUser.DeleteSubKeyTree(CRegistry.registryHome, false);
                keys.ForEach(path => Registry.CurrentUser.CreateSubKey(path).Dispose());
                foreach (var (path, name, value) in values)
                    using (var key = Registry.CurrentUser.OpenSubKey(path, true))
                        key.SetValue(name, value);
            }
        }

        [Fact]
        public void PreferencesCommittedAreLoadedAgain()
        {
            // The using declaration disposes kept at the end of the method, after every assertion.
            using var kept = new NoPreferencesYet();
            var preferences = new Preferences();
            preferences.Load();
            // With the Preferences key gone, Load gives the Info logging level.
            Assert.Equal("Info", preferences.LoggingLevel);

            // The choices are tuples. A logging level is matched on Item2 and a width on Item1,
            // and "250%" loads back as the factor 2.5.
            preferences.SelectedLoggingLevel = preferences.LoggingLevels.Single(l => l.Item2 == "Trace");
            preferences.SelectedMessageDetailsWidth = preferences.MessageDetailsWidths.Single(w => w.Item1 == "250%");
            preferences.UseSpecifiedWebBrowser = true;
            preferences.FirstTimeActions = 3;
            preferences.RuntimeOps.CccUrl = "https://ccc.example/";
            preferences.CommitChanges();

            var loaded = new Preferences();
            loaded.Load();
            Assert.Equal("Trace", loaded.LoggingLevel);
            Assert.Equal(2.5, loaded.MessageDetailsWidth);
            // Only UseSpecifiedWebBrowser was set, yet the loaded default-browser flag reads
            // false.
            Assert.False(loaded.UseDefaultWebBrowser);
            Assert.True(loaded.UseSpecifiedWebBrowser);
            Assert.Equal(3, loaded.FirstTimeActions);
            Assert.Equal("https://ccc.example/", loaded.RuntimeOps.CccUrl);
        }

        [Fact]
        public void LoginPageUsesTheIdProxyWhenNoDirectoryIdIsSet()
        {
            using var kept = new NoPreferencesYet();
            // ReloadPreferences reads the emptied key, so no directory ID is set.
            AddinModule.ReloadPreferences();
            Assert.Null(DirectoryClient.DirectoryId);

            var authUiUrl = typeof(AccountAuthentication).GetMethod("GetAuthUiUrl", BindingFlags.NonPublic | BindingFlags.Static);
            // GetAuthUiUrl is private and static and is given null. With no directory ID, it
            // answers the ID proxy URL.
            Assert.Equal(Configuration.IdProxyUrl, authUiUrl.Invoke(null, new object[] { null }));
        }

        [Fact]
        public void LoadMigratesTheLegacyRuntimeOptionsOnce()
        {
            using var kept = new NoPreferencesYet();
            // Writes a legacy runtime value list with y and n values under its own key, which Load
            // is expected to read into RuntimeOps and then delete.
            CRegistry.SetCUValueList("runtime", new Dictionary<string, string> { ["F937D4EF27"] = "y", ["688PXA083Y"] = "n" });

            var migrated = new Preferences();
            migrated.Load();
            Assert.True(migrated.RuntimeOps.DisableHardwareRendering);
            Assert.False(migrated.RuntimeOps.AllowSecureDebug);
            Assert.False(CRegistry.ExistsCUKey("runtime"));

            // The second Load runs with the legacy key gone and still reads the option, so the
            // first Load stored it with the new preferences.
            var loaded = new Preferences();
            loaded.Load();
            Assert.True(loaded.RuntimeOps.DisableHardwareRendering);
        }

        [Theory]
        [InlineData("99.1.0.0", "99.0.0.0", UpdateAction.Require)]
        [InlineData("99.1.0.0", "1.0.0.0", UpdateAction.Suggest)]
        [InlineData("1.0.0.0", "1.0.0.0", UpdateAction.None)]
        public async Task UpdateCheckDecidesOnTheVersionsTheServiceReports(string current, string required, UpdateAction expected)
        {
            lock (service.State)
            {
                service.State.SetServiceSetting("CurrentToolbarVersion", current);
                service.State.SetServiceSetting("RequiredToolbarVersion", required);
            }
            try
            {
                var (binding, client) = await Account();

                var decide = typeof(UpdateCheck).GetMethod("CheckIfUpdatesNeeded", BindingFlags.NonPublic | BindingFlags.Static);
                // CheckIfUpdatesNeeded is private and static and returns a task, so the result of
                // the reflective call is cast and then awaited.
                var info = await (Task<UpdateCheckInfo>)decide.Invoke(null, new object[] { binding, client, CancellationToken.None });

                Assert.Equal(expected, info.Action);
            }
            finally
            {
                lock (service.State)
                {
                    // Both settings are written back as null in finally, so the versions do not
                    // carry over into other tests that share the state.
                    service.State.SetServiceSetting("CurrentToolbarVersion", null);
                    service.State.SetServiceSetting("RequiredToolbarVersion", null);
                }
            }
        }
    }
}
