/*
 * Fills in service settings missing from the Messaging API response by asking the directory
 * service for the same service's settings and copying matching values onto the response object. It
 * acts as an after-execute handler and processes only a GetServiceSettings request paired with a
 * GetServiceSettingsResponse. Each returned setting is matched to a response property by lowercase
 * name and converted according to that property's type; unmatched names and unsupported types are
 * logged and ignored. Failures of one setting, or of the whole request, are logged and leave the
 * response as already received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using NLog;
using Fasterflect;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    internal static class TempVps6SettingsHack
    {
        /// <summary>
        /// Built once on first use, this maps each lowercase property name of
        /// GetServiceSettingsResponse to its real name, so a setting called "FOO" or "foo" finds
        /// the property Foo. Properties whose names differ only in case collapse to the last one
        /// enumerated.
        /// </summary>
        private static Lazy<Dictionary<string, string>> propertyNames = new Lazy<Dictionary<string, string>>(() =>
        {
            var names = new Dictionary<string, string>();
            foreach (var p in typeof(GetServiceSettingsResponse).Properties())
            {
                names[p.Name.ToLower()] = p.Name;
            }
            return names;
        });

        private static Dictionary<string, Action<GetServiceSettingsResponse, ServiceSetting>> mappings = new Dictionary<string, Action<GetServiceSettingsResponse, ServiceSetting>>();

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores the action under the given name, replacing any earlier action registered under
        /// the same name.
        /// </summary>
        internal static void AddMapping(string name, Action<GetServiceSettingsResponse, ServiceSetting> action)
        {
            mappings[name] = action;
        }

        internal static async Task AddAdditionalSettingsIfOlderVps(object oClient, AfterExecuteEventArgs args)
        {
            var request = args.Request as GetServiceSettings;
            var response = args.Response as GetServiceSettingsResponse;
            var client = oClient as SecureMessagingClient;
            var serviceGuid = client.Account.PortalGuid;
            if (request == null)
            {
                logger.Debug("Request is null or different type.");
                return;
            }
            if (response == null)
            {
                logger.Debug("Response is null or a different type.");
                return;
            }
            try
            {
                logger.Info("Getting additional settings from CCC.");
                // Asks for all settings of the client's portal service (Names null) and sends the
                // client's session token in the x-sm-msgapi-token header. ConfigureAwait(false)
                // lets the rest, including the changes to the response, continue off the caller's
                // context.
                var settingsResponseTuple = await DirectoryClient.Instance.ExecuteTaskAsync(new TempGetServiceSettings
                {
                    Names = null,
                    ServiceGuid = serviceGuid
                }, CancellationToken.None, true, new[] { Tuple.Create("x-sm-msgapi-token", client.SessionToken) }).ConfigureAwait(false);
                var additionalResponse = settingsResponseTuple.Item2;
                logger.Info("Retrieved additional settings from CCC.");
                // Settings are applied only when the directory reply has no error code and a
                // settings list; otherwise the response keeps the values the Messaging API
                // returned.
                if (string.IsNullOrEmpty(additionalResponse?.ResponseStatus?.ErrorCode) && additionalResponse?.ServiceSettings != null)
                {
                    var rtype = typeof(GetServiceSettingsResponse);
                    additionalResponse.ServiceSettings.ForEach(s =>
                    {
                        try
                        {
                            string propName = null;
                            // Names are lowercased before the lookup, so matching ignores case;
                            // returning from the lambda for an unknown name moves on to the next
                            // setting.
                            if (!propertyNames.Value.TryGetValue(s.Name.ToLower(), out propName))
                            {
                                logger.Info($"Ignoring setting {s.Name}. Not in map.");
                                return;
                            }
                            // For hash validation, the Messaging API value is kept and both values
                            // are only logged; if response.EnableHashValidation is null, the
                            // exception is caught below and the setting is ignored.
                            if (s.Name.ToLower() == "enablehashvalidation" && propertyNames.Value.ContainsKey("enablehashvalidation"))
                            {
                                logger.Info($"Service setting {s.Name} exists in Messaging API and CCC-API");
                                logger.Info($"Service setting {s.Name} has value {s.Value} in CCC-API");
                                logger.Info($"Service setting {s.Name} has value {response.EnableHashValidation.Enabled} in Messaging API");
                                logger.Info($"Value {response.EnableHashValidation.Enabled} from Messaging API for service setting {s.Name} is used");
                                return;
                            }
                            var prop = rtype.Property(propName);
                            var ptype = prop.PropertyType;
                            if (ptype == typeof(string))
                            {
                                if (response.TrySetPropertyValue(propName, s.Value))
                                {
                                    logger.Info($"Updated setting {s.Name} with value: {s.Value} from CCC-API.");
                                }
                                else
                                {
                                    logger.Warn($"Tried updating setting {s.Name} with value: {s.Value} from CCC-API but it failed.");
                                }
                            }
                            else if (ptype == typeof(List<string>))
                            {
                                // List properties take a comma-separated value, trimmed per item:
                                // "a, b ,c" becomes ["a", "b", "c"].
                                if (response.TrySetPropertyValue(propName, s.Value.Split(',').Select(e => e.Trim()).ToList()))
                                {
                                    logger.Info($"Updated setting {s.Name} with value: {s.Value} from CCC-API.");
                                }
                                else
                                {
                                    logger.Warn($"Tried updating setting {s.Name} with value: {s.Value} from CCC-API but it failed.");
                                }
                            }
                            else if (ptype == typeof(BoolFeature))
                            {
                                // Only "true" or "false", in any letter case, change a BoolFeature
                                // property; a value such as "1" or "yes" leaves it unchanged.
                                var boolVal = s.Value.ToLower();
                                if (boolVal == "true")
                                {
                                    if (response.TrySetPropertyValue(propName, new BoolFeature { Enabled = true }))
                                    {
                                        logger.Info($"Updated setting {s.Name} with value: {s.Value} from CCC-API.");
                                    }
                                    else
                                    {
                                        logger.Warn($"Tried updating setting {s.Name} with value: {s.Value} from CCC-API but it failed.");
                                    }
                                }
                                else if (boolVal == "false")
                                {
                                    if (response.TrySetPropertyValue(propName, new BoolFeature { Enabled = false }))
                                    {
                                        logger.Info($"Updated setting {s.Name} with value: {s.Value} from CCC-API.");
                                    }
                                    else
                                    {
                                        logger.Warn($"Tried updating setting {s.Name} with value: {s.Value} from CCC-API but it failed.");
                                    }
                                }
                                else
                                {
                                    logger.Info($"Can't updated setting {s.Name} with value: {s.Value} from CCC-API. {s.Value} is not a boolean.");
                                }
                            }
                            else if (ptype == typeof(int))
                            {
                                // Convert.ToInt32 throws FormatException on a non-numeric value
                                // and OverflowException outside the Int32 range, for example
                                // "3000000000".
                                if (response.TrySetPropertyValue(propName, Convert.ToInt32(s.Value)))
                                {
                                    logger.Info($"Updated setting {s.Name} with value: {s.Value} from CCC-API.");
                                }
                            }
                            else
                            {
                                logger.Info($"Setting from CCC ({s.Name}:{s.Value}) does not match anything in the VPS service settings. Not using.");
                            }
                        }
                        catch (Exception e)
                        {
                            // Catching per setting means a bad value is logged and skipped while
                            // the remaining settings are still applied.
                            logger.Info(e, "Ignoring...");
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Covers failures of the directory request itself; the response then keeps the
                // values the Messaging API sent.
                logger.Warn(e, "Can't get additional settings from CCC.");
            }
        }
    }
}
