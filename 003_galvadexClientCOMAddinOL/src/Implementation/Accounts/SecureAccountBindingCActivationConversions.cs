/*
 * Copies legacy activations from CConfig into secure account bindings, creating one binding per
 * activation that has no binding with the same portal GUID and portal user. Each new binding takes
 * its Outlook entry ID from the activation or, when that is empty, from the Outlook account
 * matched by email through a Redemption session. The binding is added and saved on the add-in's
 * runner. A continuation then re-authenticates bindings that hold only a session token and, in a
 * further background task, reloads settings, aliases and branding images for all bindings before
 * refreshing the ribbon. Existing bindings only get a missing BaseUrl filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Redemption;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public static class SecureAccountBindingCActivationConversions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static void UpgradeActivationsToBindings()
        {
            var performanceLogging = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            var legacy = CConfig.activations.activationsList;
            var newCollection = SecureAccountBinding.All;
            foreach (var activation in legacy)
            {
                // Guid.Parse throws FormatException on a penGuid that is not a GUID, which ends
                // the whole loop. A match needs both the same portal GUID and an exact,
                // case-sensitive email.
                var foundBinding = newCollection.FirstOrDefault(b => b.PortalGuid == Guid.Parse(activation.Value.penGuid) && b.PortalUser == activation.Value.email);
                if (foundBinding == null)
                {
                    var newBinding = new SecureAccountBinding();
                    var act = activation.Value;
                    if (!string.IsNullOrEmpty(act.EntryId))
                    {
                        newBinding.OutlookAccountEntryId = act.EntryId;
                    }
                    else
                    {
                        // Without a stored entry ID, the account is found through the alias's
                        // source email; if no Outlook account matches, the entry ID stays null.
                        var outlookAlias = COlState.GetOlAccountFromEmailAddress(act.email);
                        var outlookAccountIdentity = outlookAlias.srcEmail;
                        using (var cc = new CComContainer())
                        {
                            var outlookAccount = GetOutlookAccount(outlookAccountIdentity, cc);
                            newBinding.OutlookAccountEntryId = outlookAccount?.CurrentUser?.EntryID;
                        }
                    }

                    newBinding.PortalUser = act.email;
                    newBinding.ActivationGuid = act.guid;
                    newBinding.PortalGuid = Guid.Parse(act.penGuid);
                    newBinding.BaseUrl = act.penUrl;
                    newBinding.SessionToken = act.sessionToken;
                    newBinding.AuthToken = act.authenticationKey;
                    // Only allowed and blocked activations are carried over; any other status
                    // skips the activation before anything is stored.
                    switch (act.status)
                    {
                        case EMail2ActStatus.e2asAllowed:
                            newBinding.IsRegistered = true;
                            newBinding.IsActivated = true;
                            break;
                        case EMail2ActStatus.e2asBlocked:
                            newBinding.IsRegistered = true;
                            newBinding.IsActivated = true;
                            newBinding.IsBlocked = true;
                            break;
                        default:
                            // no point in preserving slips not yet activated
                            continue;
                    }
                    if (act.emailsList != null)
                    {
                        // The primary email is excluded ignoring case, so emailsList ["a", "A",
                        // "b"] with email "a" yields the aliases ["b"].
                        newBinding.Aliases.AddRange(act.emailsList.Where(e => string.Compare(e, act.email, StringComparison.CurrentCultureIgnoreCase) != 0));
                    }
                    // This task is not awaited, so the loop moves on to the next activation while
                    // this binding is being stored; Add, Save and MakeDefault run together through
                    // the runner.
                    Task.Run(async () =>
                    {
                        await AddinModule.CurrentInstance.Runner.Run(() =>
                        {
                            SecureAccountBinding.Add(newBinding);
                            SecureAccountBinding.Save();
                            if (act.isDefault)
                            {
                                SecureAccountBinding.MakeDefault(newBinding, true);
                            }
                        });
                    }).ContinueWith((t) =>
                    {
                        // The continuation runs once the storing task ends, whether or not it
                        // succeeded. A binding with a session token but no auth token is
                        // re-authenticated synchronously, with a 30-second cancellation limit on
                        // ReAuthenticate.
                        if (string.IsNullOrEmpty(newBinding.AuthToken) && !string.IsNullOrEmpty(newBinding.SessionToken))
                        {
                            try
                            {
                                var client = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(newBinding).GetClient(true, false).GetAwaiter().GetResult();
                                // A Dummy client means no usable client was returned, so the
                                // binding is removed again and the reload below is skipped for
                                // this activation.
                                if (client == SecMsg.ClientLib.SecureMessagingClient.Dummy)
                                {
                                    logger.Info($"Not upgrading {act?.pen?.penName}/{act?.email} CCC returned null url.");
                                    SecureAccountBinding.Remove(newBinding);
                                    performanceLogging.WriteLog(new SecMsg.ClientLib.Models.MethodsPerformanceLogModel() { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name, MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
                                    return;
                                }
                                var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                                client.ReAuthenticate(cancel.Token).GetAwaiter().GetResult();
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "Cannot re-authenticate.");
                            }
                        }
                        // Reloads every binding, not only the new one, so each upgraded activation
                        // starts its own full reload; a failure stops that reload and is logged as
                        // a warning.
                        Task.Run(async () =>
                        {
                            try
                            {
                                foreach (var binding in SecureAccountBinding.All)
                                {
                                    await SecureAccountBinding.LoadSettingsAndAliases(binding, false);
                                    await binding.Branding.RetrieveAllImageAsync();
                                }
                                await AddinModule.CurrentInstance.Runner.Run(() => { AddinModule.CurrentInstance.LoadPenIconsAndActivateRibbonButtons(); });
                            }
                            catch (Exception e)
                            {
                                logger.Warn(e, "Issue loading account icons and ribbon buttons.");
                            }
                        });
                    });
                }
                // for 9.4.0 update from  8.x, entries created in 8.x may not have BaseUrl set
                else if (foundBinding.BaseUrl == null && foundBinding.BaseUrl != activation.Value.penUrl)
                {
                    // Reached only for an existing binding whose BaseUrl is null while the legacy
                    // URL is not; the store is saved at once for each such binding.
                    foundBinding.BaseUrl = activation.Value.penUrl;
                    SecureAccountBinding.Save();
                }
            }
            performanceLogging.WriteLog(new SecMsg.ClientLib.Models.MethodsPerformanceLogModel() { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name, MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Attaches a new Redemption session to Outlook's MAPI namespace and returns the first
        /// account whose current user's SMTP address equals srcEmail, ignoring case, or null if
        /// none does. The namespace and accounts are registered with the caller's container, so the
        /// caller reads from the result inside its using block.
        /// </summary>
        private static RDOAccount GetOutlookAccount(string srcEmail, CComContainer cc)
        {
            var performanceLogging = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            Outlook.NameSpace outlookMapiNameSpace = cc.Add<Outlook.NameSpace>(
                AddinModule.CurrentInstance.outlookApp.GetNamespace("MAPI"),
                "GetOutlookAccount");
            var ses = RedemptionLoader.NewRdoSession();
            // Sharing MAPIOBJECT makes the Redemption session use Outlook's logged-on MAPI session
            // rather than opening its own.
            ses.MAPIOBJECT = ((dynamic)outlookMapiNameSpace).MAPIOBJECT;
            foreach (RDOAccount acc in cc.AddRange<RDOAccount>(ses.Accounts))
            {
                var defaultAccount = acc?.CurrentUser?.SMTPAddress;
                if (defaultAccount != null && string.Compare(defaultAccount, srcEmail, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    performanceLogging.WriteLog(new SecMsg.ClientLib.Models.MethodsPerformanceLogModel() { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name, MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
                    return acc;
                }
            }
            performanceLogging.WriteLog(new SecMsg.ClientLib.Models.MethodsPerformanceLogModel() { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name, MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return null;
        }
    }
}
