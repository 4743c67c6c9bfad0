/*
 * Fills a PenInformation view model for one account binding, and builds a deferred initializer for
 * a registration view model. RetrievePortalInfo fetches directory portal data and, when a client
 * is given, user and service settings in parallel. It subscribes to later settings changes, copies
 * the results into the view model on the addin's Runner, attaches branding icons, and blocks the
 * binding when the portal status forbids use. RetrieveRegistrationViewModel gathers portal data,
 * cached settings and branding images up front. It returns an action that applies them to a view
 * model and starts RetrievePortalInfo in the background without a client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System.Reflection;
using System.Drawing;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;

namespace galvadex.Client.COMAddin.OL.Implementation.Bindings
{
    using SecureMessagingRestClient = SecMsg.ClientLib.SecureMessagingRestClient;

    public static class PortalInformationRetriever
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Extension on the portal view model. When portalVM or its PenGuid is null, or PenGuid is
        /// not a GUID, all fetching is skipped and only the performance log is written.
        /// </summary>
        public static async Task RetrievePortalInfo(this PenInformation portalVM, SecureMessagingClient client,
            SecureAccountBinding binding, Session session, CancellationToken token)
        {
            var performanceLogging = new PerformanceLogging();

            if (Guid.TryParse(portalVM?.PenGuid, out var pg))
            {

                // Each parallel task writes one of these locals. They are read only after
                // Task.WhenAll completes, so no task depends on another's result.
                PublicGetServiceResponse portalInfo = null;
                GetUserSettingsResponse uSettings = null;
                GetServiceSettingsResponse settings = null;

                try
                {
                    // The directory lookup always runs, and only the second item of its returned
                    // tuple is used.
                    var tasks = new List<Task>
                    {
                        Task.Run(async () =>
                        {
                            var tuple = await DirectoryClient.Instance.GetPortalInformation(pg, token);
                            portalInfo = tuple.Item2;
                        })
                    };
                    // Without a client, user and service settings stay null, and the view model is
                    // filled from directory data alone.
                    if (client != null)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            if (session != null)
                            {
                                // Cancellation propagates out through WhenAll. Any other failure
                                // is swallowed so a missing user-settings response does not fail
                                // the load; uSettings then stays null.
                                try
                                {
                                    uSettings = (await client.ExecuteTaskAsync(new GetUserSettings(), token)).Response;
                                }
                                catch (OperationCanceledException)
                                {
                                    throw;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }));
                        tasks.Add(Task.Run(async () =>
                        {
                            if (session != null)
                            {
                                try
                                {
                                    settings = (await client.ExecuteTaskAsync(new GetServiceSettings(), token)).Response;
                                }
                                catch (OperationCanceledException)
                                {
                                    throw;
                                }
                                catch (Exception)
                                {
                                }

                                // The branding set is created here even when the settings call
                                // failed. The same on-demand creation is repeated further down for
                                // loads made without a client.
                                if (binding.Branding == null)
                                {
                                    binding.Branding = new PortalBrandingSet(binding.PortalGuid);
                                }

                            }
                        }));
                    }

                    // WhenAll rethrows a faulted task. After that, the directory response status
                    // is checked, so an error reported by the directory aborts the load even when
                    // both settings calls succeeded.
                    await Task.WhenAll(tasks);
                    SecureMessagingRestClient.ThrowIfErrors(portalInfo.ResponseStatus, portalInfo);
                }
                catch (Exception ex)
                {
                    // Errors are logged and rethrown unchanged, so callers still see the original
                    // exception.
                    logger.Error(ex);
                    throw;
                }

                // Every call adds another SettingsChanged handler to the session's client, so
                // reloading the same account stacks handlers. This step is skipped when there is
                // no session.
                await Task.Run(async () =>
                {
                    if (session == null)
                    {
                        return;
                    }
                    SecureMessagingClient secureMessagingClient = await session.GetClient();
                    // The handler switches to the addin's Runner before touching the view model.
                    // It updates only the parts present in the event: user settings refresh the
                    // e-mail address, and service settings refresh the name, feature flags and
                    // reminder tooltip.
                    secureMessagingClient.SettingsChanged += (s, e) =>
                    {
                        AddinModule.CurrentInstance.Runner.Run(() =>
                        {
                            if (e.NewServiceSettings != null || e.NewUserSettings != null)
                            {
                                if (e.NewUserSettings != null)
                                {
                                    portalVM.UserSettings = e.NewUserSettings;
                                    portalVM.AccountEmailAddress = e.NewUserSettings.EmailAddress;
                                }

                                if (e.NewServiceSettings != null)
                                {
                                    portalInfo.ServiceName = e.NewServiceSettings.ServiceName;
                                    portalVM.Settings = e.NewServiceSettings;
                                    // Unlike the initial load, which only ever raises these flags
                                    // to true, a settings change assigns the new value. A feature
                                    // switched off on the server is therefore cleared here.
                                    portalVM.IsFyeoEnabled = e.NewServiceSettings?.FYEO?.Enabled == true;
                                    portalVM.IsConfidentialEnabled = e.NewServiceSettings?.Confidential?.Enabled == true;
                                    portalVM.IsRemindersEnabled = e.NewServiceSettings?.EnableESignatureAutomaticReminders?.Enabled == true;
                                    var after = e.NewServiceSettings?.ReminderAfterNDaysESignatureReceived;
                                    var every = e.NewServiceSettings?.ReminderEveryNDaysESignatureReceived;
                                    var until = e.NewServiceSettings?.ReminderMaxNDaysESignatureReceived;
                                    // The resource text has {1}, {2} and {3} replaced by the
                                    // after, every and maximum day counts, and a missing count
                                    // becomes 0. For example, after=3, every=2 and until=null give
                                    // 3, 2 and 0.
                                    portalVM.RemindersEnabledTooltip = SecMsgResources.Instance.GetString("*" +
                                            SecMsgResourceKey.Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.ON_BODY)
                                        .Replace("{1}", after.GetValueOrDefault().ToString())
                                        .Replace("{2}", every.GetValueOrDefault().ToString())
                                        .Replace("{3}", until.GetValueOrDefault().ToString());
                                }
                            }
                        });
                    };
                }, token);

                // Checked after subscribing and before the view model is written. A cancelled load
                // therefore leaves the view model untouched by this pass, though the subscription
                // stays.
                token.ThrowIfCancellationRequested();
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    portalVM.Name = portalInfo?.ServiceName ?? settings?.ServiceName;
                    portalVM.CertificationLevel = (int?) portalInfo?.ServiceStatus ?? 0;
                    portalVM.Settings = settings;
                    portalVM.UserSettings = uSettings;
                    portalVM.AccountEmailAddress = binding.PortalUser;
                    portalVM.AccountFirstName = uSettings?.FirstName;
                    portalVM.AccountLastName = uSettings?.LastName;
                    // The settings web app link is the fallback only when the directory yields no
                    // WebApp URL value.
                    portalVM.ServicesUrl = portalInfo?.Urls[ServiceUrlType.WebApp] ?? settings?.WebAppLink;
                    portalVM.IsDefault = binding?.IsDefault ?? false;
                    portalVM.IsBasic = false;
                    portalVM.CertificationLevel = 10;
                    portalVM.IsSso = portalInfo.SSOEnabled;
                    portalVM.UserLevel = uSettings?.UserGroup?.Name;

                    // These flags are only raised here, never cleared. A true value already on the
                    // view model survives a load whose settings are missing.
                    if (settings?.FYEO?.Enabled == true)
                    {
                        portalVM.IsFyeoEnabled = true;
                    }


                    if (settings?.Confidential?.Enabled == true)
                    {
                        portalVM.IsConfidentialEnabled = true;
                    }

                    if (settings?.EnableESignatureAutomaticReminders?.Enabled == true)
                    {
                        portalVM.IsRemindersEnabled = true;
                        var after = settings?.ReminderAfterNDaysESignatureReceived;
                        var every = settings?.ReminderEveryNDaysESignatureReceived;
                        var until = settings?.ReminderMaxNDaysESignatureReceived;
                        portalVM.RemindersEnabledTooltip = SecMsgResources.Instance.GetString("*" +
                                SecMsgResourceKey.Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.ON_BODY)
                            .Replace("{1}", after.GetValueOrDefault().ToString())
                            .Replace("{2}", every.GetValueOrDefault().ToString())
                            .Replace("{3}", until.GetValueOrDefault().ToString());
                    }
                });

                // Icons come from the binding's branding set, created on demand. The 48 and 24
                // pixel entries are read on the calling thread and bound to the view model on the
                // Runner.
                if (portalVM != null && binding != null)
                {
                    if (binding.Branding == null)
                    {
                        binding.Branding = new PortalBrandingSet(binding.PortalGuid);
                    }
                    var b48 = binding.Branding[PortalBrandingSize.Icon48];
                    var b24 = binding.Branding[PortalBrandingSize.Icon24];
                    // This Runner call is not awaited, so the method goes on to the status check
                    // without waiting for the icons to be set.
                    AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        portalVM.Icon = b48.Image.ToImageSource();
                        portalVM.SmallIcon = b24.Image.ToImageSource();

                        // Each later change to a branding image updates the matching icon on the
                        // Runner. These handlers are added again on every call for the same
                        // binding.
                        b48.Changed += (sender, args) =>
                        {
                            AddinModule.CurrentInstance.Runner.Run(() => portalVM.Icon = args.Image.ToImageSource());
                        };
                        b24.Changed += (sender, args) =>
                        {
                            AddinModule.CurrentInstance.Runner.Run(() => portalVM.SmallIcon = args.Image.ToImageSource());
                        };
                    });
                }


                // Invalid, Suspended and Cancelled portals mark the binding blocked and call the
                // static Save on the Runner before throwing PortalSuspendedException. The block is
                // therefore saved even though the caller receives an exception. Any other status
                // is only logged.
                switch (portalInfo.ServiceStatus)
                {
                    case ServiceStatus.Invalid:
                    case ServiceStatus.Suspended:
                    case ServiceStatus.Cancelled:
                        logger.Info($"Portal status is {portalInfo.ServiceStatus}. Cannot continue. Blocking account.");
                        await AddinModule.CurrentInstance.Runner.Run(() =>
                        {
                            binding.IsBlocked = true;
                            SecureAccountBinding.Save();
                        });

                        throw new PortalSuspendedException(portalInfo.ServiceStatus);
                    default:
                        logger.Info($"Portal status is {portalInfo.ServiceStatus}.");
                        break;
                }
            }

            // Reached only when nothing above threw, including the case where PenGuid did not
            // parse.
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }
        
        /// <summary>
        /// Does the slow work, the directory lookup and image downloads, before returning, so the
        /// returned action can fill a view model synchronously. IsRegistration selects the
        /// Registering state; otherwise the state is QuickStart.
        /// </summary>
        public static async Task<Action<RegistrationViewModel>> RetrieveRegistrationViewModel(SecureAccountBinding binding,
            bool IsRegistration)
        {
            var performanceLogging = new PerformanceLogging();

            var state = RegistrationState.Activating;
            // The session is looked up once here and later handed to the background
            // RetrievePortalInfo call inside the returned action.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);

            PublicGetServiceResponse portalInfo = null;
            GetUserSettingsResponse uSettings = null;
            GetServiceSettingsResponse settings = null;

            // The list holds a single task with no cancellation token, so the await below waits
            // only on the directory call.
            var tasks = new List<Task>
            {
                Task.Run(async () =>
                {
                    var tuple = await DirectoryClient.Instance.GetPortalInformation(binding.PortalGuid);
                    portalInfo = tuple.Item2;
                })
            };

            // Registered accounts reuse the settings cached on the binding. For other accounts
            // both stay null, and directory data alone supplies the name and image links.
            if (binding.IsRegistered)
            {
                settings = binding.ServiceSettings;
                uSettings = binding.UserSettings;
            }

            await Task.WhenAll(tasks);

            var userActivationMode = settings?.InviteUser?.Enabled == true
                ? SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.SecureEmail] + " (By invitation only)"
                : SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.SecureEmail];

            byte[] bytes = null;
            byte[] poweredByBytes = null;
            byte[] bannerBytes = null;

            try
            {
                // Tries the 64, then 48, then 24 pixel icon, stopping at the first that returns
                // bytes. For each size, the settings link is preferred over the directory's
                // branding entry of the same key.
                bytes = await SecureMessagingClient.GetResourceAsync(settings?.Branding?.ImageLink64x ??
                                                                     portalInfo?.Branding.TryGet("64x")) ??
                        await SecureMessagingClient.GetResourceAsync(settings?.Branding?.ImageLink48x ??
                                                                     portalInfo?.Branding.TryGet("48x")) ??
                        await SecureMessagingClient.GetResourceAsync(settings?.Branding?.ImageLink24x ??
                                                                     portalInfo?.Branding.TryGet("24x"));
                poweredByBytes = await SecureMessagingClient.GetResourceAsync(settings?.Branding?.PoweredBy.ImageLink ??
                                                                              portalInfo?.Branding.TryGet("PoweredBy"));
                bannerBytes = await SecureMessagingClient.GetResourceAsync(settings?.Branding?.ImageLinkBanner ??
                                                                           portalInfo?.Branding.TryGet("Banner"));
            }
            catch (Exception ex)
            {
              logger.Warn(ex, "Failed to get powered by logo.");
            }


            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            // The action runs later, on whatever thread invokes it, using the values captured
            // above. It can be called more than once, each time starting a new background load.
            return vm =>
            {
                vm.PenInfo = new PenInformation()
                {
                    AccountEmailAddress = binding.PortalUser,
                    PenGuid = binding.PortalGuid.ToString("D")
                };

                // Fire-and-forget: RetrievePortalInfo gets no client, so it loads directory data
                // only. Its errors, including a blocked-portal exception, are only logged here.
                Task.Run(async () =>
                {
                    try
                    {
                        await vm.PenInfo.RetrievePortalInfo(null, binding, session, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                });

                vm.EmailAddress = binding.PortalUser;
                vm.FirstName = uSettings?.FirstName ?? string.Empty;
                vm.LastName = uSettings?.LastName ?? string.Empty;
                // The service name from settings wins; otherwise the directory's service name is
                // used.
                vm.PortalName = settings?.ServiceName ?? portalInfo.ServiceName;

                // Both non-registration branches choose QuickStart, so the activation and block
                // flags do not change the resulting state.
                if (IsRegistration)
                {
                    state = RegistrationState.Registering;
                }
                else if (!binding.IsActivated || binding.IsBlocked)
                {
                    state = RegistrationState.QuickStart;
                }
                else
                {
                    state = RegistrationState.QuickStart;
                }

                vm.State = state;
                vm.Icon = bytes?.ToImage()?.ToImageSource();
                // An explicit PoweredBy flag in the settings decides. Without one, the logo is
                // shown whenever its bytes were downloaded, and ShowPoweredBy also needs those
                // bytes to convert into an image.
                if (settings?.Branding?.PoweredBy?.Enabled ?? poweredByBytes != null)
                {
                    vm.PoweredByIcon = poweredByBytes?.ToImage()?.ToImageSource();
                    vm.ShowPoweredBy = vm.PoweredByIcon != null;
                }

                vm.BannerIcon = bannerBytes?.ToImage()?.ToImageSource();
            };
        }
    }
}
