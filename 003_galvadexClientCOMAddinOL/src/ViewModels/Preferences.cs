/*
 * Holds the add-in's user preferences as bindable properties and stores them under the current
 * user's registry home. Properties marked with PrefAttribute are found by reflection. Loading
 * reads the Preferences key, plus a nested key for each KeyName such as RuntimeOptions, and parses
 * the stored text back into each property type. Saving writes only the values that differ from a
 * baseline object. When no Preferences key can be read, Load migrates the encrypted legacy
 * settings value and the runtime key into these properties, saves them and deletes the legacy
 * data. Reactions set up in the constructor keep paired options consistent, and each load rebuilds
 * the activation list from the activated accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Preferences;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using SecMsg.ClientLib.Extensions;
using System.Windows;
using System.Windows.Input;
using NLog;
using Fasterflect;

namespace galvadex.Client.COMAddin.OL.ViewModels
{
    public class Preferences : ViewModelBase
    {
        /// <summary>
        /// Choices offered for the details pane width; Item1 is the label shown and Item2 is the
        /// factor kept in MessageDetailsWidth, which SelectedMessageDetailsWidth matches on.
        /// </summary>
        private static readonly List<Tuple<string, double>> messageDetailsWidths = new List<Tuple<string, double>>
            {
                Tuple.Create(@"100%", 1.00),
                Tuple.Create(@"125%", 1.25),
                Tuple.Create(@"150%", 1.50),
                Tuple.Create(@"200%", 2.00),
                Tuple.Create(@"250%", 2.50),
                Tuple.Create(@"300%", 3.00),
                Tuple.Create(@"350%", 3.50),
                Tuple.Create(@"400%", 4.00),
            };      
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so one value applies to every instance; EnableUseQueueMonitor exposes it
        /// read-only for binding.
        /// </summary>
        public static bool AllowEnableSecureQueueMonitor = true;

        public Preferences()
        {
            // Created first so the nested options object exists when the loaders and the saver
            // recurse into the RuntimeOptions key.
            RuntimeOps = new RuntimeOptions();
            // The two browser reactions keep the flags exclusive: turning one on clears the other,
            // and turning one off while the other is also off turns the other back on, so one
            // browser choice stays selected.
            React(() => UseDefaultWebBrowser, () =>
            {
                if (UseDefaultWebBrowser)
                {
                    UseSpecifiedWebBrowser = false;
                }
                else if (!UseDefaultWebBrowser && !UseSpecifiedWebBrowser)
                {
                    UseSpecifiedWebBrowser = true;
                }
            });

            React(() => UseSpecifiedWebBrowser, () =>
            {
                if (UseSpecifiedWebBrowser)
                {
                    UseDefaultWebBrowser = false;
                }
                else if (!UseDefaultWebBrowser && !UseSpecifiedWebBrowser)
                {
                    UseDefaultWebBrowser = true;
                }
            });

            this.Activations = new System.Collections.ObjectModel.ObservableCollection<SecureAccountBinding>();
            ResetTipsCommand = new ResetTipsCommand();

            // Item1 is localized display text and Item2 is the level name kept in LoggingLevel;
            // SelectedLoggingLevel looks entries up by Item2.
            LoggingLevels = new List<Tuple<string, string>>
				{
                    Tuple.Create(SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.LoggingLevels.Trace], "Trace"),
                    Tuple.Create(SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.LoggingLevels.Info], "Info"),
                    Tuple.Create(SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.LoggingLevels.Error], "Error"),
				};

            // These two reactions stop both options from being true together, because whichever
            // one is switched on clears the other; with the defaults true and false, turning on
            // collapsing sets hiding to false.
            React(() => this.HidePelleMexWhenCreatingBasicMessages, () =>
            {
                if (this.HidePelleMexWhenCreatingBasicMessages && this.CollapseDeliveryOptionsWhenCreatingNewBasic)
                {
                    this.CollapseDeliveryOptionsWhenCreatingNewBasic = false;
                }
            });
            React(() => this.CollapseDeliveryOptionsWhenCreatingNewBasic, () =>
            {
                if (this.CollapseDeliveryOptionsWhenCreatingNewBasic && this.HidePelleMexWhenCreatingBasicMessages)
                {
                    this.HidePelleMexWhenCreatingBasicMessages = false;
                }
            });

        }

        [Pref(LegacyName = "bool-useDefaultBrowser")]
        public bool UseDefaultWebBrowser { get => Get<bool>(() => UseDefaultWebBrowser, true); set => Set(value, () => UseDefaultWebBrowser); }
        public bool UseSpecifiedWebBrowser { get => Get<bool>(() => UseSpecifiedWebBrowser, false); set => Set(value, () => UseSpecifiedWebBrowser); }

        [Pref(LegacyName = "str-specifiedBrowserEXELocation")]
        public string SpecifiedWebBrowserPath { get => Get<string>(() => SpecifiedWebBrowserPath); set => Set(value, () => SpecifiedWebBrowserPath); }
        /// <summary>
        /// Properties without a Pref attribute, like these two, are skipped by every loader and by
        /// the saver, so each session starts them at their getter defaults.
        /// </summary>
        public bool AutoRetrieveSecureMessages { get => Get<bool>(() => AutoRetrieveSecureMessages, true); set => Set(value, () => AutoRetrieveSecureMessages); }
        public bool AutoRetrieveSendSecureMessages { get => Get<bool>(() => AutoRetrieveSendSecureMessages, true); set => Set(value, () => AutoRetrieveSendSecureMessages); }
        [Pref(LegacyName = "bool-hidePaneForNewE1M")]
        public bool CollapseDeliveryOptionsWhenCreatingNewBasic { get => Get<bool>(false); set => Set(value); }

        /// <summary>
        /// Has no legacy name, so migration skips it and it starts from its default of true.
        /// </summary>
        [Pref]
        public bool HidePelleMexWhenCreatingBasicMessages { get => Get<bool>(true); set => Set(value); }
        [Pref]
        public bool HidePelleMexWhenViewingBasicMessages { get => Get<bool>(false); set => Set(value); }

        [Pref(LegacyName = "automaticallyRemoveReadRcptRequest")]
        public bool AutomaticallyRemoveReadReceipt { get => Get<bool>(() => AutomaticallyRemoveReadReceipt, false); set => Set(value, () => AutomaticallyRemoveReadReceipt); }

        public bool UseQueueMonitor { get => Get<bool>(true); set => Set(value); }
        public bool EnableUseQueueMonitor { get => AllowEnableSecureQueueMonitor; }

        [Pref(LegacyName = "bool-disableFirstTimeActions")]
        public bool HideDidYouKnowTooltips { get => Get<bool>(false); set => Set(value); }
        [Pref(LegacyName = "int-firstActionsFlags")]
        public int FirstTimeActions { get => Get<int>(0); set => Set(value); }

        public bool UseNewUserInterface { get => Get<bool>(() => UseNewUserInterface); set => Set(value, () => UseNewUserInterface); }

        [Pref(LegacyName = "bool-useSystemProxy")]
        public bool UserSystemProxySettings { get => Get<bool>(true); set => Set(value); }

        public List<Tuple<string, double>> MessageDetailsWidths => messageDetailsWidths;
        [Pref(LegacyName = "double-pelleMexWidth")]
        public double MessageDetailsWidth
        { 
            get => Get<double>(1);
            // Invalid input falls back to 1: NaN, zero or less, and 15 or more all store 1, so 20
            // becomes 1 while 2.5 is kept.
            set => Set(!Double.IsNaN(value) && value > 0.0 && value < 15.0 ? value : 1);
        }
        public Tuple<string, double> SelectedMessageDetailsWidth {
            // When nothing has been selected yet, returns the entry whose factor equals
            // MessageDetailsWidth; First needs an exact match, so the width must be one of the
            // listed factors, e.g. 1.5 gives the 150% entry.
            get => Get<Tuple<string, double>>(null) ?? MessageDetailsWidths.First(dsw => dsw.Item2 == MessageDetailsWidth);
            set {
                Set(value);
                // The tuple is not a Pref; only the factor copied here reaches the registry.
                this.MessageDetailsWidth = value.Item2;
            }
        }

        public List<Tuple<string, string>> LoggingLevels { get => Get<List<Tuple<string, string>>>(); private set => Set(value); }

        [Pref(LegacyName = "str-loggingLevel")]
        public string LoggingLevel { get => Get("Info"); set => Set(value); }

        [Pref]
        public string LogsRetention { get => Get(""); set => Set(value); }

        [Pref]
        public string FolderFilesCountInPreCreateAttachments { get => Get(""); set => Set(value); }

        public Tuple<string, string> SelectedLoggingLevel
        {
            // The lookup runs as the default argument on every read, so LoggingLevel must hold one
            // of the listed names for First to find an entry.
            get => Get(this.LoggingLevels.First(ll => ll.Item2 == LoggingLevel));
            set
            {
                Set(value);
                // Only the name copied into LoggingLevel is persisted; the selected tuple lives in
                // memory.
                this.LoggingLevel = value.Item2;
            }
        }

        [Pref(LegacyName = "bool-scanBasicDlpHeaders")]
        public bool ScanBasicDlpHeaders { get => Get<bool>(() => ScanBasicDlpHeaders); set => Set(value, () => ScanBasicDlpHeaders); }

        #region Activations
        public System.Collections.ObjectModel.ObservableCollection<SecureAccountBinding> Activations { get; set; }
        /// <summary>
        /// Holds the activation chosen as default; CommitChanges applies it to the account
        /// bindings.
        /// </summary>
        public SecureAccountBinding DefaultActivation { get => Get<SecureAccountBinding>(() => DefaultActivation); set => Set(value, () => DefaultActivation); }
        #endregion
        /// <summary>
        /// KeyName makes the loaders and the saver recurse into a Preferences\RuntimeOptions subkey
        /// instead of storing a single value; migration reads the legacy runtime key by its literal
        /// name.
        /// </summary>
        [Pref(KeyName = "RuntimeOptions", LegacyName = "runtime")]
        public RuntimeOptions RuntimeOps { get => Get<RuntimeOptions>(); set => Set(value); }

        /// <summary>
        /// Reads the Pref properties of self (this by default) from HKCU\&lt;registry
        /// home&gt;\&lt;keyName&gt;. Returns true once that key has been read, and false when the
        /// key is missing or anything throws, which Load takes to mean no new preferences exist
        /// yet.
        /// </summary>
        private bool LoadNewPreferences(object self = null, string keyName = "Preferences")
        {
            try
            {
                self = self ?? this;

                var userRegistryPath = CRegistry.registryHome;

                // If the registry home key is missing, the second OpenSubKey call throws and the
                // catch returns false.
                var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(userRegistryPath)
                    .OpenSubKey(keyName);

                if (registryKey == null)
                {
                    return false;
                }

                // Collects every property, public or not, that carries PrefAttribute.
                var allPrefProps = self.GetType()
                    .PropertiesWith(Flags.AllMembers, typeof(PrefAttribute));

                foreach (var property in allPrefProps)
                {
                    PrefAttribute prefAttr = (PrefAttribute)property.Attributes(typeof(PrefAttribute)).First();
                    var valueName = prefAttr.ValueName;
                    var innerKeyName = prefAttr.KeyName;
                    var propertyType = property.Type();
                    if (innerKeyName != null)
                    {
                        // Recurses into the nested object with a deeper path, e.g.
                        // Preferences\RuntimeOptions; the result is ignored, so a missing subkey
                        // keeps the nested defaults and the outer load still succeeds.
                        LoadNewPreferences(property.GetValue(self), keyName + @"\" + innerKeyName);
                    }
                    else
                    {
                        // The property's current value as text is the fallback, so a missing value
                        // round-trips to the getter default, e.g. a missing MessageDetailsWidth
                        // yields "1", which parses to 1.0.
                        var value = registryKey.GetValue(valueName ?? property.Name, property.GetValue(self)?.ToString());

                        if (propertyType.IsAssignableFrom(typeof(string)))
                        {
                            property.SetValue(self, value);
                        }
                        else if (propertyType.IsAssignableFrom(typeof(double)))
                        {
                            // The saver stores doubles and bools as text, so they are parsed here;
                            // text that does not parse leaves the property unchanged.
                            if (double.TryParse((value as string), out var valueDouble))
                            {
                                property.SetValue(self, valueDouble);
                            }
                        }
                        else if (propertyType.IsAssignableFrom(typeof(bool)))
                        {
                            if (bool.TryParse((value as string), out var valueBool))
                            {
                                property.SetValue(self, valueBool);
                            }
                        }
                        else if (propertyType.IsAssignableFrom(typeof(int)))
                        {
                            // The registry keeps an int it was given as a DWORD and hands it back
                            // as an int, not as text.
                            if (int.TryParse(value?.ToString(), out var valueInt))
                            {
                                property.SetValue(self, valueInt);
                            }
                        }
                        else if (propertyType.IsEnum)
                        {
                            // Enum text is parsed by member name.
                            var enumValue = Enum.Parse(propertyType, (value as string));
                            property.SetValue(self, enumValue);
                        }
                        else
                        {
                            // Types with no branch keep their current value.
                            logger.Warn($"Can't set preference {property.Name} because conversion of {value} does not exist.");
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // The preferences don't exist yet. Migrate old settings into preferences.
                return false;
            }
        }

        /// <summary>
        /// Saves non-default preferences into the Registry
        /// </summary>
        private void SaveNewPreferences(object self = null, object defaultSelf = null, string keyName = "Preferences")
        {
            // Writes under HKCU\<registry home>\<keyName>; defaultSelf is the baseline object
            // compared property by property.
            self = self ?? this;

            var userRegistryPath = CRegistry.registryHome;

            // The home key is opened writable so CreateSubKey can add or open the subkey; a
            // failure here is outside the per-property catch.
            var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(userRegistryPath, true)
                    .CreateSubKey(keyName);

            var allPrefProps = self.GetType()
                .PropertiesWith(Flags.AllMembers, typeof(PrefAttribute));

            foreach (var property in allPrefProps)
            {
                // Each property has its own try, so one failing value is logged and the rest are
                // still written.
                try
                {
                    PrefAttribute prefAttr = (PrefAttribute)property.Attributes(typeof(PrefAttribute)).First();
                    var valueName = prefAttr.ValueName;
                    var innerKeyName = prefAttr.KeyName;
                    if (innerKeyName != null)
                    {
                        // Recurses with the matching nested objects of both instances, so nested
                        // values are compared with the baseline's nested values.
                        SaveNewPreferences(property.GetValue(self), property.GetValue(defaultSelf), keyName + @"\" + innerKeyName);
                    }
                    else
                    {
                        var defaultValue = property.GetValue(defaultSelf);
                        var val = property.GetValue(self);

                        if (val == null && defaultValue != null)
                        {
                            // A null value against a non-null baseline removes the stored value,
                            // so the loader falls back to the getter default.
                            registryKey.DeleteValue(valueName ?? property.Name);
                        }
                        else if (val != null && defaultValue == null)
                        {
                            registryKey.SetValue(valueName ?? property.Name, val);
                        }
                        else if (val == null && defaultValue == null)
                        {
                            continue;
                        }
                        else if (!property.GetValue(self).Equals(defaultValue))
                        {
                            registryKey.SetValue(valueName ?? property.Name, property.GetValue(self));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Failed to save {property.Name}.");
                }
            }
        }

        /// <summary>
        /// Migrates from the legacy store: the "settings" value, decrypted and read through
        /// CEncoding by each property's LegacyName, plus the "runtime" key list for RuntimeOptions.
        /// Returns false only if something throws, and Load ignores the result.
        /// </summary>
        private bool LoadLegacySettings()
        {
            var decryptedValue = string.Empty;

            var encryptedValue = CRegistry.GetCUValue("settings");
            if (!string.IsNullOrEmpty(encryptedValue))
            {
                decryptedValue = CCryptoEngine.Decrypt(encryptedValue);
            }

            try
            {
                var enc = new CEncoding(decryptedValue);
                var allPrefProps = this.GetType()
                    .PropertiesWith(Flags.AllMembers, typeof(PrefAttribute));

                foreach (var property in allPrefProps)
                {
                    PrefAttribute prefAttr = (PrefAttribute)property.Attributes(typeof(PrefAttribute)).First();
                    var legacyName = prefAttr.LegacyName;
                    var innerKeyName = prefAttr.KeyName;
                    var propertyType = property.Type();
                    if (innerKeyName != null)
                    {
                        // Compared with the KeyName value RuntimeOps is declared with.
                        if (innerKeyName == "RuntimeOptions")
                        {
                            // Only runtime properties whose legacy name is in this list are set.
                            if (CRegistry.ExistsCUKey("runtime"))
                            {
                                var runtimeOps = CRegistry.GetCUValueList("runtime");
                                var innerSelf = property.GetValue(this);

                                var allRuntimeOpsProps = innerSelf.GetType()
                                    .PropertiesWith(Flags.AllMembers, typeof(PrefAttribute));

                                foreach (var innerProperty in allRuntimeOpsProps)
                                {
                                    // attribute is type of PrefAttribute in Attributes()
                                    PrefAttribute innerPrefAttr = (PrefAttribute)innerProperty.Attributes(typeof(PrefAttribute)).First();
                                    legacyName = innerPrefAttr.LegacyName;
                                    // Only bool properties are migrated from the runtime list;
                                    // others, such as the string LastKnownVersion, are logged and
                                    // keep their defaults.
                                    if (innerProperty.Type().IsAssignableFrom(typeof(bool)) && legacyName != null && runtimeOps.ContainsKey(legacyName))
                                    {
                                        // Case-sensitive match against "y", "on" or "true"; any
                                        // other text, e.g. "yes" or "True", gives false.
                                        innerProperty.SetValue(innerSelf, (new string[] { "y", "on", "true" }).Contains(runtimeOps[legacyName]));
                                    }
                                    else
                                    {
                                        logger.Warn($"Can't load {innerProperty.Name}.");
                                    }
                                }
                            }
                        }
                    }
                    else if (legacyName == null)
                    {
                        // if legacy name doesnt exist, skip
                        logger.Info("Setting has no legacy name. Skipping.");
                        continue;
                    }
                    else if (!enc.Exists(legacyName))
                    {
                        logger.Info($"Legacy value ({legacyName}) wasn't set. Skipping..");
                        continue;
                    }
                    else if (propertyType.IsAssignableFrom(typeof(string)))
                    {
                        var val = enc.GetValue(legacyName);
                        // An empty legacy string keeps the current default.
                        if (!string.IsNullOrEmpty(val))
                        {
                            property.SetValue(this, val);
                        }
                    }
                    else if (propertyType.IsAssignableFrom(typeof(bool)))
                    {
                        property.SetValue(this, enc.GetValueAsBool(legacyName));
                    }
                    else if (propertyType.IsAssignableFrom(typeof(double)))
                    {
                        // A NaN result is skipped, keeping the default.
                        if (!Double.IsNaN(enc.GetValueAsDouble(legacyName)))
                        {
                            property.SetValue(this, enc.GetValueAsDouble(legacyName));
                        }
                    }
                    else if (propertyType.IsEnum)
                    {
                        // The legacy integer is used as a position in the array Enum.GetValues
                        // returns, not as the enum's numeric value; negative results are skipped.
                        var val = enc.GetValueAsInt(legacyName);
                        if (val >= 0)
                        {
                            property.SetValue(this, Enum.GetValues(propertyType).GetValue(val));
                        }
                    }
                    else if (propertyType.IsAssignableFrom(typeof(int)))
                    {
                        var val = enc.GetValueAsInt(legacyName);

                        // Negative results are skipped, keeping the default.
                        if (val >= 0)
                        {
                            property.SetValue(this, val);
                        }
                    }
                    else
                    {
                        // Property was not able to be set because its type is unknown
                        logger.Warn("Not sure what to do with property: " + property.Name + ".");
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the stored preferences, or on first run migrates the legacy settings, then
        /// refreshes the activations.
        /// </summary>
        public void Load()
        {

            if (LoadNewPreferences())
            {
                logger.Info("Loaded preferences.");
            }
            else
            {
                logger.Info("Preferences don't exist yet. Loading old settings.");
                // The migration result is ignored; whatever properties were set are saved next.
                LoadLegacySettings();
                // Runs before the legacy data is deleted. No Preferences key exists yet, so Save
                // compares against the constructor defaults and writes only migrated values that
                // differ from them.
                Save();
                logger.Info("Old settings migrated to preferences. Deleting old settings.");
                DeleteLegacySettings();
            }

            LoadActivations();

            // Reset after every load, so a stored VerifyBasicMessageRecipients is not carried into
            // the running session.
            RuntimeOps.VerifyBasicMessageRecipients = null;
            RuntimeOps.EnableVerifyBasicMessageRecipients = false;
        }

        private void DeleteLegacySettings()
        {
            logger.Info("Deleting legacy settings from the registry.");
            var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CRegistry.registryHome, true);
            // Each deletion has its own try, so a missing settings value does not stop the runtime
            // key from being removed.
            try
            {
                registryKey.DeleteValue("settings");
            }
            catch
            {
                logger.Info("Couldn't delete settings. Maybe it doesn't exist.");
            }
            try
            {
                registryKey.DeleteSubKeyTree("runtime");
            }
            catch
            {
                logger.Info("Couldn't delete runtime. Maybe it doesn't exist.");
            }

        }
        /// <summary>
        /// Clears and refills the list from the activated accounts; DefaultActivation becomes the
        /// last account flagged IsDefault and is left as it was if none is flagged.
        /// </summary>
        private void LoadActivations()
        {
            Activations.Clear();
            foreach (var account in SecureAccountBinding.Activated)
            {
                Activations.Add(account);
                if (account.IsDefault)
                {
                    DefaultActivation = account;
                }
            }
        }

        public void CommitChanges()
        {
            // Only a chosen activation that isn't already the default is promoted, and then all
            // preferences are saved.
            if (DefaultActivation != null && !DefaultActivation.IsDefault)
            {
                SecureAccountBinding.MakeDefault(DefaultActivation, true);
            }
            Save();
        }

        public ICommand ResetTipsCommand { get; private set; }

        /// <summary>
        /// A plain auto-property, so it starts false and its value does not go through Get and Set
        /// like the other preferences.
        /// </summary>
        [Pref("OpenBrowserNewWindow", LegacyName = "bool-openBrowserInNewWindow")]
        public bool OpenBrowserNewWindow { get; set; }

        
        public void Save()
        {
            // engineDefaults carries only the getter and constructor defaults, while allDefaults
            // also loads what is stored now.
            var engineDefaults = new Preferences();
            var allDefaults = new Preferences();
            // If the stored preferences load, the baseline is what the registry already holds, so
            // only values changed since then are written; otherwise the constructor defaults are
            // the baseline.
            if (!allDefaults.LoadNewPreferences()) 
            { 
                allDefaults = null; 
            }
            // Only save values that are not the default
            SaveNewPreferences(this, allDefaults ?? engineDefaults);
        }

        public Visibility SecureFileSharingKindProductTypeVisibility => PortalIsActiveAndSecureFileSharingKind() ? Visibility.Collapsed : Visibility.Visible;

        public string DefaultSecureEmailPortal => PortalIsActiveAndSecureFileSharingKind() ? SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.DefaultSecureEmailPortal.SecureFileSharing] : SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.DefaultSecureEmailPortal.EmailMessagePrivacy];

        /// <summary>
        /// True only when at least one account is activated and the default account's product type,
        /// reached through null-conditional access, counts as a secure file sharing kind.
        /// </summary>
        private bool PortalIsActiveAndSecureFileSharingKind()
        {
            if (SecureAccountBinding.Activated.Any())
                if ((SecureAccountBinding.Default?.ServiceSettings?.ProductType).IsSecureFileSharingKind())
                    return true;

            return false;
        }
    }

    /// <summary>
    /// Runtime switches stored in the RuntimeOptions subkey of Preferences; their LegacyName values
    /// match entries in the legacy runtime key list used during migration.
    /// </summary>
    public class RuntimeOptions : ViewModelBase
    {
        [Pref(LegacyName = "F937D4EF27")]
        public bool DisableHardwareRendering { get => Get<bool>(false); set => Set(value); }
        [Pref(LegacyName = "688PXA083Y")]
        public bool AllowSecureDebug { get => Get<bool>(false); set => Set(value); }

        [Pref(LegacyName = "AKS98NVB6S")]
        public bool EnableTestMenu { get => Get<bool>(false); set => Set(value); }
        [Pref(LegacyName = "7I09JLC65A")]
        public bool DisableGSyncSupport { get => Get<bool>(false); set => Set(value); }
        [Pref(LegacyName = "0CN98IK0L1")]
        public string LastKnownVersion { get => Get<string>(""); set => Set(value); }
        [Pref(LegacyName = "53CA6576FD-DefaultCCC")]
        public string CccId { get => Get<string>(""); set => Set(value); }
        [Pref]
        public string CccUrl { get => Get<string>(""); set => Set(value); }
        [Pref]
        public string AuthUiUrl { get => Get<string>(""); set => Set(value); }

        /// <summary>
        /// Persisted, but Load resets it to null; EnableVerifyBasicMessageRecipients has no Pref
        /// attribute and is never stored.
        /// </summary>
        [Pref]
        public bool? VerifyBasicMessageRecipients { get => Get<bool?>(); set => Set(value); }
        public bool EnableVerifyBasicMessageRecipients { get => Get<bool>(false); set => Set(value); }

        #region Feature Flags
        /// <summary>
        /// ValueName fixes the registry value name. The six flags below use this value as their
        /// default, so setting it to false changes every flag that has no value of its own.
        /// </summary>
        [Pref(ValueName = "FeatureFlagsDefault")]
        public bool? FeatureFlagsDefault { get => Get<bool>(true); set => Set(value); }
        [Pref(ValueName = "138997-Hide-buttons-for-send-documents-for-approval")]
        public bool? HideButtonsForSendDocumentsForApproval { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        [Pref(ValueName = "139001-Hide-New-Secure-button-Outlook-Addin")]
        public bool? HideNewSecureButtons { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        [Pref(ValueName = "139010-Remove-note-on-recall-popup-documents-for-approval")]
        public bool? RemoveNoteOnRecallPopupDocumentsForApproval { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        [Pref(ValueName = "138993-Hide-unused-functionality-message-details-composing-message")]
        public bool? HideUnusedFunctionalityMessageDetailsComposingMessage { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        [Pref(ValueName = "139005-Hide-disabled-functionality-in-Inbox-folder")]
        public bool? HideDisabledFunctionalityInInboxFolder { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        [Pref(ValueName = "140597-Hide-Disabled-Functionality-In-New-Secure-Dropdown")]
        public bool? HideDisabledFunctionalityInNewSecureDropdown { get => Get<bool?>(FeatureFlagsDefault); set => Set(value); }
        #endregion
    }
}
