/*
 * Holds the add-in's process-wide configuration in one lazily created instance and exposes it
 * through static members: user and install folders, the client GUID, the PEN and activation lists,
 * the default activation and a per-profile cache of Outlook accounts. Init must run first. It
 * creates or finds the current-user registry key and root folder, loads or generates the client
 * GUID, applies logging, proxy, directory and feature-flag preferences, and registers the
 * read-mode handlers. LoadEmail2Accounts then fills the PEN and activation lists from the
 * registry, moving older single-value storage into per-entry lists. Later changes are written back
 * to the registry by the Save methods, and activation changes are announced through
 * onActivationsChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using IOPath = System.IO.Path;
using Microsoft.Win32;
using NLog;
using galvadex.Client.COMAddin;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.ViewModels;
using galvadex.Client.Dialogs;
using SecMsg.ClientLib;
using System.Linq;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Common.Serialization;

namespace galvadex.Client {
    public class CConfig {

        /// <summary>
        /// Signature for onActivationsChangedEvent handlers. RegisterActivation and
        /// RemoveActivation raise the event synchronously on the caller's thread, after the
        /// registry has been written.
        /// </summary>
        public delegate void ActivationNotifier(ActivationsChangedEventArgs e);

        /// <summary>
        /// The single shared instance. Every static member reads it through configInstance, so
        /// after Reset the next access builds a fresh instance with constructor defaults.
        /// </summary>
        private static CConfig _oConfigSingleton;
        private const string ROOT_USER_TOOLBAR_FOLDER = @"PelleMex\Toolbar";
        private const string ROOT_USER_FOLDER = @"PelleMex";
        private const string USER_DATA_FOLDER = @"data";
        private const string MEDIA_FOLDER = @"media";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string _sCPGuid;
        private string _sRootUserFolder;
        private string _sInstallFolder;

        private CActivationList _oActivationsList;
        private CPENList _oPENList;
        private string _sCPVersion;
        private string _sCPType;
        private bool _bUsingClickOnce;
        private string _sServerUpdateSWF;
        /// <summary>
        /// Set by Init when the current-user registry key did not exist yet. It is cleared only by
        /// ResetNewInstallFlag.
        /// </summary>
        private bool _bIsNewInstall;
        private bool _bAcceptCertPermanentlyAfterActivation;
        private bool _bCandidateActivation;
        /// <summary>
        /// Created on first read of candidatePENs and dropped again by Reset.
        /// </summary>
        private List<CPEN> _oCandidatePENs;
        private CClientSettings _oSettings;
        private string _sCurrentProfileName;
        private string _sOlProductCode;
        /// <summary>
        /// In-memory copy of the default activation GUID. An empty value means "not loaded yet", so
        /// the defaultActivationGUID getter goes back to the registry.
        /// </summary>
        private string _sDefaultActivationGUID;

        /// <summary>
        /// Stays null until the first UpdateCachedOlAccounts or LoadCachedOlAccounts call.
        /// UpdateCachedOlAccounts uses that null to detect its first call.
        /// </summary>
        private COlAccountsCache _olAccountsCache;

        public static event ActivationNotifier onActivationsChangedEvent;

        public static CConfig configInstance {
            get {
                if (_oConfigSingleton == null) {
                    // Double-checked locking: the inner null test stops a second thread that was
                    // waiting on the lock from building another instance once the first thread has
                    // assigned the field.
                    lock (typeof(CConfig))  //lock this so other threads don't break it pouring in
                    {
                        if (_oConfigSingleton == null)
                            _oConfigSingleton = new CConfig();
                    }
                }
                return _oConfigSingleton;
            }
        }

        /// <summary>
        /// Sets neutral defaults only. Folders, GUID, version and install data stay empty until
        /// Init fills them. ClickOnce is assumed true until Init checks for appconfig.xml.
        /// </summary>
        public CConfig() {
            _sCPGuid = string.Empty;
            _sInstallFolder =  string.Empty;
            _oActivationsList = new CActivationList();
            // Each new activation list gets the session creator's handler. An instance built after
            // Reset subscribes again on its own new list.
            _oActivationsList.ActivationAdded += SessionCreator.ActivationAdded;
            _oPENList = new CPENList();
            _sCPVersion = string.Empty;
            _sCPType = string.Empty;
            _bUsingClickOnce = true;
            _sServerUpdateSWF = string.Empty;
            _sCurrentProfileName = "";
            _sOlProductCode = "";
            _bIsNewInstall = false;
            _bCandidateActivation = false;
            _bAcceptCertPermanentlyAfterActivation = false;
            _oCandidatePENs = null;
            _oSettings = new CClientSettings();
            _olAccountsCache = null;
            _sDefaultActivationGUID = "";
            _sRootUserFolder = "";
        }

        public static bool readOnlyReadMode => false;

        //Install
        public static bool isNewInstall => configInstance._bIsNewInstall;
        /// <summary>
        /// True when the per-user registry key exists. InitialSettings creates that key, so Init
        /// reads this value before calling InitialSettings to detect a new install.
        /// </summary>
        public static bool configured => CRegistry.ExistsCUKey();

        public static bool usingClickOnce => configInstance._bUsingClickOnce;
        public static string cpVersion => configInstance._sCPVersion;

        public static string cpType => configInstance._sCPType;

        public static string cpGUID => configInstance._sCPGuid;

        public static string rootFolder => configInstance._sRootUserFolder;

        public static string dataFolder => IOPath.Combine(configInstance._sRootUserFolder, USER_DATA_FOLDER);

        public static string mediaFolder => IOPath.Combine(configInstance._sRootUserFolder, MEDIA_FOLDER);

        public static string installFolder => configInstance._sInstallFolder;

        public static string currentProfileName => configInstance._sCurrentProfileName;

        /// <summary>
        /// True once a GUID is held. After Init this always holds, because Init generates and
        /// stores a GUID when none is found.
        /// </summary>
        public static bool cpIsRegistered => configInstance._sCPGuid != string.Empty;


        public static CPENList pens => configInstance._oPENList;

        public static int activationsCount => configInstance._oActivationsList.count;

        public static int activationsAllowedCount => configInstance._oActivationsList.allowedCount;

        public static int activationsAllowedEmailsCount => configInstance._oActivationsList.allowedEmailsCount;

        //Folders
        public static string attachmentsFolder => IOPath.Combine(dataFolder, "attachments");

        public static string messageCacheFolder => IOPath.Combine(dataFolder, "msgcache");

        /// <summary>
        /// Takes everything in the local application data path before the first double backslash.
        /// For example, "C:\Base\Local\\Vendor\Addin" becomes "C:\Base\Local", giving
        /// "C:\Base\Local\PelleMex\Toolbar\data\drcache". The path is built from the local data
        /// path and not from rootFolder.
        /// </summary>
        public static string draftsCacheFolder {
            get {
                var appDataPath = AddinModule.LocalApplicationDataPath;
                var idx = appDataPath.IndexOf(@"\\");
                if (idx >= 0) appDataPath = appDataPath.Substring(0, idx);
                return IOPath.Combine(
                    IOPath.Combine(IOPath.Combine(appDataPath, ROOT_USER_TOOLBAR_FOLDER), USER_DATA_FOLDER),
                    "drcache");
            }
        }

        /// <summary>
        /// Same prefix trimming as draftsCacheFolder, giving "...\PelleMex\Toolbar\data\icons".
        /// </summary>
        public static string penIconCacheFolder {
            get {
                var appDataPath = AddinModule.LocalApplicationDataPath;
                // Unlike draftsCacheFolder, this search uses an ordinal comparison instead of the
                // current culture.
                var idx = appDataPath.IndexOf(@"\\", StringComparison.Ordinal);
                if (idx >= 0) appDataPath = appDataPath.Substring(0, idx);
                return IOPath.Combine(
                    IOPath.Combine(IOPath.Combine(appDataPath, ROOT_USER_TOOLBAR_FOLDER), USER_DATA_FOLDER),
                    "icons");
            }
        }

        public static string blankAttachFileName => @"galvadex-attachments.txt";

        public static string blankAttachFullPath => IOPath.Combine(attachmentsFolder, blankAttachFileName);

        public static string memberInfoFolder => IOPath.Combine(dataFolder, @"members");


        public static bool acceptCertPermanentlyAfterActivation {
            get { return configInstance._bAcceptCertPermanentlyAfterActivation; }
            set { configInstance._bAcceptCertPermanentlyAfterActivation = value; }
        }

        public static bool candidateActivation {
            get { return configInstance._bCandidateActivation; }
            set { configInstance._bCandidateActivation = value; }
        }

        /// <summary>
        /// Never returns null. The list is created on first access and then shared until Reset.
        /// </summary>
        public static List<CPEN> candidatePENs {
            get {
                if (configInstance._oCandidatePENs == null)
                    configInstance._oCandidatePENs = new List<CPEN>();
                return configInstance._oCandidatePENs;
            }
        }

        public static CActivationList activations => configInstance._oActivationsList;

        //Server Urls
        public static string swfServerUrl => configInstance._sServerUpdateSWF;

        public static event EventHandler onNewInstallCompleted;

        /// <summary>
        /// Attached to each loaded or newly registered activation's getActivationPEN, so an
        /// activation resolves its PEN by GUID from the shared PEN list.
        /// </summary>
        public CPEN OnActivationGetPEN(string sPENGuid) {
            return pens.GetPEN(sPENGuid);
        }

        internal static string profileAccountOpsStore => "accounts";

        /// <summary>
        /// Registry value name for the default activation. It is a hash of the current profile name
        /// plus a fixed suffix, so each Outlook profile keeps its own default. It differs from
        /// olAccountsCacheStore only by that suffix.
        /// </summary>
        private static string defaultActivationStore =>
            CCryptoEngine.GeneratePasswordHash(string.Format("{0}.A0DGJL", configInstance._sCurrentProfileName),
                "account-settings");

        private static void SaveDefaultActivation(string sGUID) {
            // Stores "random#guid#ticks#ms", encrypted. Any '#' in the random part is changed to
            // '-', so a decrypted value splits into exactly four parts and the GUID is always part
            // 1. The random prefix and timestamps mean the same GUID does not give the same stored
            // value twice.
            var sValue = CCryptoEngine.EncryptBase(string.Format("{0}#{1}#{2}#{3}",
                CCryptoEngine.GetRandomKey().Replace("#", "-"), sGUID, DateTime.Now.Ticks,
                DateTime.Now.Millisecond));
            CRegistry.SetCUValue(profileAccountOpsStore, defaultActivationStore, sValue);
        }

        /// <summary>
        /// Picks the first enabled activation as the default and saves it. With no enabled
        /// activations, only the in-memory value is cleared and the registry entry stays as it was.
        /// </summary>
        private static void ResetDefaultActivation() {
            if (activations != null && activations.countEnabled > 0) {
                configInstance._sDefaultActivationGUID = activations.enabledActivations[0].guid;
                SaveDefaultActivation(configInstance._sDefaultActivationGUID);
            } else
                configInstance._sDefaultActivationGUID = "";
        }

        public static string defaultActivationGUID {
            get {
                // The registry is read only while the cached value is empty. When nothing is
                // stored, or the decrypted value does not split into four parts, the default is
                // reset to the first enabled activation. If decryption throws, the error is
                // logged, the cache stays empty and "" is returned, so the next read tries again.
                if (string.IsNullOrEmpty(configInstance._sDefaultActivationGUID)) {
                    var sValue = CRegistry.GetCUValue(profileAccountOpsStore, defaultActivationStore);
                    if (string.IsNullOrEmpty(sValue))
                        ResetDefaultActivation();
                    else
                        try {
                            var sAllParts = CCryptoEngine.DecryptBase(sValue).Split('#');
                            if (sAllParts == null || sAllParts.Length != 4) ResetDefaultActivation();
                            else
                                configInstance._sDefaultActivationGUID = sAllParts[1];
                        } catch (Exception ex) { logger.Info(ex); }
                }
                return configInstance._sDefaultActivationGUID;
            }
            set {
                // An empty value is ignored and never clears the default. The registry is written
                // and the menus flagged for reload only when the GUID actually changes.
                if (string.IsNullOrEmpty(value)) return;
                if (string.IsNullOrEmpty(configInstance._sDefaultActivationGUID) ||
                    configInstance._sDefaultActivationGUID != value) {
                    configInstance._sDefaultActivationGUID = value;
                    SaveDefaultActivation(configInstance._sDefaultActivationGUID);
                    COlState.needReloadMenus = true;
                    COlState.needReloadDefPENMenuIcon = true;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no default activation, or when that activation has no PEN or
        /// no PEN profile.
        /// </summary>
        public static bool defaultActivationDisableDraftHooks {
            get {
                var activation = GetDefaultActivation();
                if (activation == null)
                    return false;
                if (activation.pen == null || activation.pen.penProfile == null)
                    return false;
                return activation.pen.penProfile.disableDraftHooks;
            }
        }

        public static CActivation GetDefaultActivation() {
            var sDef = defaultActivationGUID;
            // Reading defaultActivationGUID first may already have reset and saved a default. This
            // check then exits early when nothing is enabled.
            if (activations == null || activations.countEnabled == 0 || string.IsNullOrEmpty(sDef)) {
                logger.Info(
                    $"GetDefaultActivation :: there are no enabled activations. Default Activation cannot be determined ({sDef}).");
                return null;
            }
            // Only an activation whose status is allAvailable counts. Any other status is treated
            // as missing and leads to the reset below.
            var oRet = GetAllowedActivationByGUID(sDef);
            if (oRet != null) return oRet;
            //this will only happen if the default activation was deleted for example -- needs control when a new default activation is saved at the registry
            logger.Info(
                "GetDefaultActivation :: Configured Default activation does not exist. Resetting it to first one of the list.");
            // One retry only: reset to the first enabled activation and look it up again. If that
            // activation is not allAvailable either, null is returned without a further reset.
            ResetDefaultActivation();
            sDef = defaultActivationGUID;
            if (string.IsNullOrEmpty(sDef)) {
                logger.Info("GetDefaultActivation :: Default Activation cannot be determined.");
                return null;
            }
            oRet = GetAllowedActivationByGUID(sDef);
            if (oRet == null) {
                logger.Info("GetDefaultActivation :: Reset Default Activation cannot be determined.");
                return null;
            }
            return oRet;
        }

        public static List<CActivation> preferredActivations => activations.preferredActivations;

        /// <summary>
        /// Returns null for a null or empty GUID, for an unknown GUID, and for a known activation
        /// whose status is anything other than allAvailable.
        /// </summary>
        public static CActivation GetAllowedActivationByGUID(string sActivationGUID) {
            CActivation oRet = null;
            if (sActivationGUID == null || sActivationGUID == string.Empty) return null;
            oRet = configInstance._oActivationsList.GetActivationByGUID(sActivationGUID);
            if (oRet != null && oRet.status != EMail2ActStatus.allAvailable)
                oRet = null;
            return oRet;
        }

        public static string GetPreferredEmail(int iIndex) {
            return activations.GetPreferredEmail(iIndex);
        }

        public static int GetPreferredActivationCountForEmail(string sEMail) {
            return activations.GetPreferredActivationCountForEmail(sEMail);
        }

        public static CActivation GetActivationByGUID(string sActivationGUID) {
            return activations.GetActivationByGUID(sActivationGUID);
        }

        public static void RegisterActivation(CActivation oAct) {
            logger.Info("CConfig.RegisterActivation :: starting");
            if (oAct == null) {
                logger.Info("CConfig.RegisterActivation :: Act is null");
                return;
            }
            // Existence is checked before Add, so the event can report whether the activation was
            // added or updated. Only a newly added activation gets the PEN lookup handler, which
            // avoids attaching it twice.
            var exists = activations.Exists(oAct.guid);
            activations.Add(oAct);
            // When SaveActivations returns false, the activation stays in the in-memory list but
            // no handler is attached and no event is raised.
            if (SaveActivations())
                if (!exists) {
                    oAct.getActivationPEN += configInstance.OnActivationGetPEN;
                    if (onActivationsChangedEvent != null)
                        onActivationsChangedEvent(new ActivationsChangedEventArgs(EActivationAction.aaAdded, oAct));
                } else {
                    if (onActivationsChangedEvent != null)
                        onActivationsChangedEvent(new ActivationsChangedEventArgs(EActivationAction.aaUpdated, oAct));
                }
        }

        public static CActivation GetActivationByE2UK(string sE2UK) {
            if (sE2UK == string.Empty || sE2UK == "") return null;
            var oAct = activations.GetActivation(sE2UK);
            if (oAct != null) return oAct;
            return null;
        }
        
        public static IEnumerable<CActivation> GetActivationsByPenGuid(Guid penGuid) {
            // Compared without regard to case. Guid.ToString() gives the hyphenated form without
            // braces, so a stored penGuid in any other format never matches. Only enabled
            // activations are searched.
            return activations.enabledActivations.Where(activation => activation.penGuid.ToLower() == penGuid.ToString().ToLower()); 
        }

        public static CActivation GetActivationByEntryId(string entryId) {
            // Searches only enabled activations and returns the first whose EntryId matches
            // exactly, or null.
            return activations.enabledActivations.FirstOrDefault(a => a.EntryId == entryId);
        }

        public static CActivation GetActivationByPENGuid(string sEmail, string sPENGuid) {
            // An empty email or PEN GUID returns null without a lookup.
            if (sEmail == string.Empty || sEmail == "" || sPENGuid == "") return null;
            var oAct = activations.GetActivation(sEmail, sPENGuid);
            if (oAct != null) return oAct;
            return null;
        }

        public static bool RemoveActivation(CActivation oAct) {
            if (oAct == null) return false;
            try {
                logger.Info($"RemoveActivation :: Removing Activation:\n{Serializer.Serialize(oAct)}");
                var penGuid = oAct.pen.penGuid;
                // The PEN is removed as well when this activation is the only one using it, so
                // PENs no longer used by any activation are not left behind. Removals happen in
                // memory. Only the activation list is saved here.
                if (activations.IsOnlyActWithService(oAct.guid, oAct.penGuid))
                    pens.Remove(oAct.pen);
                activations.Remove(oAct);
                SaveActivations();
                if (onActivationsChangedEvent != null)
                    onActivationsChangedEvent(new ActivationsChangedEventArgs(EActivationAction.aaDeleted, oAct));
            } catch (Exception ex) {
                logger.Info(ex, "RemoveActivation");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the PEN from memory only. Nothing is written to the registry here.
        /// </summary>
        public static bool RemovePEN(CPEN oPEN) {
            try {
                pens.Remove(oPEN);
            } catch (Exception ex) {
                logger.Info(ex, "RemovePEN");
                return false;
            }
            return true;
        }

        #region Account Management
        internal static COlAccountsCache olAccountsCache => configInstance._olAccountsCache;

        /// <summary>
        /// Per-profile registry value name for the accounts cache, built like
        /// defaultActivationStore but with a different suffix.
        /// </summary>
        internal static string olAccountsCacheStore =>
            CCryptoEngine.GeneratePasswordHash(string.Format("{0}.A1HJKS", configInstance._sCurrentProfileName),
                "account-settings");

        /// <summary>
        /// Logs a serialized copy of a non-empty cache before replacing it with an empty one. The
        /// registry entry is not changed until SaveCachedOlAccounts runs.
        /// </summary>
        internal static void ResetCachedOlAccounts(string sReason) {
            logger.Info("Removing accounts cache. Reason: '{0}'", sReason);
            if (configInstance._olAccountsCache != null && configInstance._olAccountsCache.accounts != null &&
                configInstance._olAccountsCache.accounts.Count > 0) {
                var strTmp = Serializer.Serialize(configInstance._olAccountsCache);
                logger.Info($"Accounts backup:\n{strTmp}");
            }
            configInstance._olAccountsCache = new COlAccountsCache();
            logger.Info("Accounts cache reset successfully");
        }

        internal static void LoadCachedOlAccounts() {
            var sValue = CRegistry.GetCUValue(profileAccountOpsStore, olAccountsCacheStore);
            logger.Info($"Loading OL cached account\n{sValue}");
            // A missing value gives an empty cache and leaves the registry untouched.
            if (string.IsNullOrEmpty(sValue)) {
                configInstance._olAccountsCache = new COlAccountsCache();
                return;
            }
            try {
                configInstance._olAccountsCache =
                    Serializer.Deserialize<COlAccountsCache>(CCryptoEngine.DecryptBase(sValue));
            } catch (Exception ex) {
                logger.Info(ex,
                    "Accounts had wrong format.  Recreating the list and removing the registry entry");
                // A value that cannot be decrypted or deserialized is first copied under the store
                // name plus "_" and the current ticks, then removed. The raw data is kept for
                // inspection and the next load starts empty.
                CRegistry.SetCUValue(profileAccountOpsStore, string.Format("{0}_{1}", olAccountsCacheStore, DateTime.Now.Ticks), sValue);
                CRegistry.RemoveCUValue(profileAccountOpsStore, olAccountsCacheStore);
                configInstance._olAccountsCache = new COlAccountsCache();
            }
        }

        internal static void UpdateCachedOlAccounts(string sProductCode,
            Dictionary<string, COlAccount> olAccounts) {
            logger.Info("Started. ProdCode: {0}, IsCacheNull?: {1}", sProductCode, configInstance._olAccountsCache == null);
            if (olAccounts != null)
                logger.Info(Serializer.Serialize(olAccounts));
            configInstance._sOlProductCode = sProductCode;
            // The registry is read only on the first call in a process. Later calls update the
            // cache already in memory.
            if (configInstance._olAccountsCache == null) //First load/call only!
                LoadCachedOlAccounts();
            // The registry is written only when UpdateAccounts reports a change, so repeated calls
            // with the same accounts cost no registry write.
            if (configInstance._olAccountsCache.UpdateAccounts(sProductCode, olAccounts))
                SaveCachedOlAccounts();
        }

        internal static void SaveCachedOlAccounts() {
            if (configInstance._olAccountsCache != null) {
                // The whole cache is serialized, encrypted and written as one value, replacing the
                // previous one.
                var accountsStr = Serializer.Serialize(configInstance._olAccountsCache);
                logger.Info($"Started. Data for registry:\n{accountsStr}");
                logger.Info("Saving data to registry. Profile: {0}, cacheStore: {1}", profileAccountOpsStore, olAccountsCacheStore);
                CRegistry.SetCUValue(profileAccountOpsStore, olAccountsCacheStore,
                    CCryptoEngine.EncryptBase(accountsStr));
                return;
            }
            logger.Info("Warning, configInstance._olAccountsCache is NULL (Skipped)");
        }

        public static bool UpdatePendingAccount(string sHashID, string sEmailAddress, string sAccType) {
            // Expects the cache to have been loaded already. With a null cache the call throws
            // instead of returning false. The cache is saved only when the pending entry was
            // changed.
            if (configInstance._olAccountsCache.UpdatePendingAccount(sHashID, sEmailAddress, sAccType)) {
                SaveCachedOlAccounts();
                return true;
            }
            return false;
        }

        #endregion

        public static void Init(string sCPVersion, string sCPType, string sOlProfileName) {

            try {
                // A failure here is logged and start-up continues.
                SetAddinToBeNotDisabled();
            }
            catch (Exception ex) {
                logger.Error("Error occured during adding an add-in to list of do not disable addins folder in registry " + ex.GetType()?.Name + " occured: "+ ex.Message);
            }

            // Must run before InitialSettings, which creates the registry key that configured
            // checks.
            if (!configured) configInstance._bIsNewInstall = true;

            //Initial Settings (Backward Compatibility)
            configInstance.InitialSettings();
            configInstance._sCPVersion = sCPVersion;
            configInstance._sCPType = sCPType;
            configInstance._sCurrentProfileName = sOlProfileName;

            //CP GUID
            var strCPGuid = CRegistry.GetCUValue(@"cpguid");
            // A stored GUID is decrypted. When none is stored, or it decrypts to empty, a new GUID
            // is generated and saved encrypted, so the same GUID is reused on later starts.
            if (!string.IsNullOrEmpty(strCPGuid))
                configInstance._sCPGuid = CCryptoEngine.Decrypt(strCPGuid);
            if (string.IsNullOrEmpty(configInstance._sCPGuid)) {
                configInstance._sCPGuid = Guid.NewGuid().ToString();
                CRegistry.SetCUValue("cpguid", CCryptoEngine.Encrypt(configInstance._sCPGuid));
            }

            //Other options
            configInstance._sServerUpdateSWF = CRegistry.GetCUValue("swfURL");
            if (configInstance._sServerUpdateSWF == string.Empty) configInstance._sServerUpdateSWF = "http://media.example/redist/mediaplayer1.8.swf";

            //install folder
            var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", string.Empty));
            configInstance._sInstallFolder = fileInfo.Directory.FullName;

            //using clickonce
            configInstance._bUsingClickOnce =
                File.Exists(IOPath.Combine(configInstance._sInstallFolder, "appconfig.xml"));

            //load accounts
            var strAccounts = CRegistry.GetCUValue(@"settings");
            if (strAccounts != null && strAccounts != string.Empty)
                CCryptoEngine.Decrypt(strAccounts);

            // If the saved logging level cannot be parsed or applied, the preference is changed to
            // "Info" and logging is set to Info.
            try { AddinModule.CurrentInstance.SetLogConfiguration(LogLevel.FromString(AddinModule.Preferences.LoggingLevel)); } catch (Exception) { AddinModule.Preferences.LoggingLevel = "Info"; AddinModule.CurrentInstance.SetLogConfiguration(LogLevel.Info); }
            CHttpPostRequest.useSystemProxy = AddinModule.Preferences.UserSystemProxySettings;

            WpfRenderingModeSelector.SetRenderingMode();
            #region Directory Client configuration

            DirectoryClient.CreateInstance(AddinModule.CurrentInstance.AddinName, COlState.toolbarVersionStr);

            // An explicit directory URL takes precedence. The directory id is used only when no
            // URL is set.
            if (!string.IsNullOrEmpty(AddinModule.Preferences.RuntimeOps.CccUrl))
            {
                DirectoryClient.SetDirectoryUrl(AddinModule.Preferences.RuntimeOps.CccUrl);
            }
            else if (!string.IsNullOrEmpty(AddinModule.Preferences.RuntimeOps.CccId))
            {
                DirectoryClient.SetDirectoryUrlKey(AddinModule.Preferences.RuntimeOps.CccId);
            }

            #endregion
            #region Set configurable Feature flags


            // Each flag below is copied only when the runtime preference has a value, so flags
            // without a preference keep what RegistryUtils already holds.
            if (AddinModule.Preferences.RuntimeOps.FeatureFlagsDefault.HasValue)
            {
                RegistryUtils.FeatureFlagsDefault = AddinModule.Preferences.RuntimeOps.FeatureFlagsDefault;

            }

            if (AddinModule.Preferences.RuntimeOps.HideButtonsForSendDocumentsForApproval.HasValue)
            {
                RegistryUtils.HideButtonsForSendDocumentsForApproval = AddinModule.Preferences.RuntimeOps.HideButtonsForSendDocumentsForApproval;
            }

            if (AddinModule.Preferences.RuntimeOps.HideNewSecureButtons.HasValue)
            {
                RegistryUtils.HideNewSecureButtons = AddinModule.Preferences.RuntimeOps.HideNewSecureButtons;
            }

            if (AddinModule.Preferences.RuntimeOps.HideDisabledFunctionalityInNewSecureDropdown.HasValue)
            {
                RegistryUtils.HideDisabledFunctionalityInNewSecureDropdown = AddinModule.Preferences.RuntimeOps.HideDisabledFunctionalityInNewSecureDropdown;
            }

            if (AddinModule.Preferences.RuntimeOps.HideUnusedFunctionalityMessageDetailsComposingMessage.HasValue)
            {
                RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage = AddinModule.Preferences.RuntimeOps.HideUnusedFunctionalityMessageDetailsComposingMessage;
            }

            if (AddinModule.Preferences.RuntimeOps.HideDisabledFunctionalityInInboxFolder.HasValue)
            {
                RegistryUtils.HideDisabledFunctionalityInInboxFolder = AddinModule.Preferences.RuntimeOps.HideDisabledFunctionalityInInboxFolder;
            }

            if (AddinModule.Preferences.RuntimeOps.RemoveNoteOnRecallPopupDocumentsForApproval.HasValue)
            {
                RegistryUtils.RemoveNoteOnRecallPopupDocumentsForApproval = AddinModule.Preferences.RuntimeOps.RemoveNoteOnRecallPopupDocumentsForApproval;
            }

            #endregion

            //The order of initialization here is important
            DlpReadMode.Load(
                new SecureTideReadMode(), // order is important: STD goes before Cisco
                new CiscoDlpReadMode(),
                new MsForefrontReadMode() // order is important: MsForefront goes after Cisco
            );
        }
        
        private static void SetAddinToBeNotDisabled() {

            // Only Outlook major versions 15 and 16 are handled. Other versions leave the registry
            // untouched.
            int majorVersion = COlState.majorOlVersion;
            
            // If the office version does not support the change, then it does nothing.
            if (majorVersion == 16 || majorVersion == 15) {

                var regPath = $@"Software\Microsoft\Office\{majorVersion}.0\Outlook\Resiliency\DoNotDisableAddinList";
                // Opens the DoNotDisableAddinList key for writing, creating it when missing. The
                // value is written only when it is not already 1, so repeated starts do not
                // rewrite it.
                var regKey = Registry.CurrentUser.OpenSubKey(regPath, true) ?? Registry.CurrentUser.CreateSubKey(regPath);

                // If the existing value is not a DWORD, the cast throws. Init catches and logs
                // that.
                if (((int?)regKey.GetValue("OutlookToolbar.AddinModule", 0)) != 1)
                    regKey.SetValue("OutlookToolbar.AddinModule", 1, RegistryValueKind.DWord);
            }
        }

        internal static void LoadEmail2Accounts(Dictionary<string, COlAccount> accounts) {
            // The current format stores PENs as a list of entries under "services". When that list
            // is missing, the older single encrypted value is imported instead.
            var prev = CRegistry.GetCUValueList("services");
            if (prev != null) configInstance._oPENList.Load(prev);
            else {
                var penLists = string.Empty;
                var strPensList = CRegistry.GetCUValue(@"services");
                if (strPensList != null && strPensList != string.Empty)
                    penLists = CCryptoEngine.Decrypt(strPensList);
                // With no PENs in either format, loading stops here and activations are not read
                // at all.
                if (penLists == string.Empty || penLists == null || penLists == "") {
                    logger.Info(
                        $"***Info***\nThere are no PENs detected. Stopped loading settings here. NewInstall?: {configInstance._bIsNewInstall}");
                    return;
                }
                logger.Info("***Info***\nImporting old style PENs storage");
                configInstance._oPENList.ImportFromV16(penLists);
                // After import, the old value is copied to "svcs_" and removed, then the PENs are
                // saved as a list. The next start then takes the list branch.
                CRegistry.SetCUValue(@"svcs_", strPensList);
                CRegistry.RemoveCUValue("services");
                SavePENs();
            }
            var activationsList = CRegistry.GetCUValueList(@"accounts\" + configInstance._sCurrentProfileName);
            if (activationsList != null) {
                // An entry with an empty name is dropped from memory and from the registry before
                // loading, so it can never act as an activation.
                if (activationsList.ContainsKey(""))
                {
                    logger.Info("Config.LoadEmail2Accounts. Found empty default activation. **REMOVED** \n" + activationsList[""]);
                    activationsList.Remove("");
                    CRegistry.RemoveCUValue(@"accounts\" + configInstance._sCurrentProfileName, "");
                }
                // Activations are resolved against the PEN list loaded above. Every loaded
                // activation then gets the PEN lookup handler.
                configInstance._oActivationsList.Load(activationsList, pens);
                foreach (var v in configInstance._oActivationsList.activationsList.Values)
                    v.getActivationPEN += configInstance.OnActivationGetPEN;
            }
            else {
                //Find Old Structure 
                var activationLists = string.Empty;
                var cryptAccounts = CRegistry.GetCUValue(@"activations");
                // No current list and no old-format value: there is nothing to load, and the
                // duplicate and unknown-PEN checks below are skipped.
                if (cryptAccounts == null || cryptAccounts.Length < 1) return;
                try {
                    activationLists = CCryptoEngine.Decrypt(cryptAccounts);
                } catch (Exception ex) {
                    logger.Info(ex, "CConfig.Load.ActivationsDecrypt");
                    return;
                }
                configInstance._oActivationsList.LoadOldSource(activationLists, pens);
                // Keeps the old encrypted value under "activations_" before removing it, the same
                // way the PEN migration does.
                CRegistry.SetCUValue(@"activations_", cryptAccounts);
                CRegistry.RemoveCUValue(@"activations");
                var missingAccountActivations = new List<CActivation>();
                if (accounts != null && accounts.Count > 0) {
                    var accs = ",";
                    foreach (COlAccount oAcc in accounts.Values)
                        accs = accs + oAcc.email.ToLower() + ",";
                    // Only old-format activations whose email has no matching Outlook account are
                    // dropped. If no accounts are passed, every imported activation is kept.
                    foreach (CActivation oAct in activations.activationsList.Values)
                        if (!accs.Contains("," + oAct.email.ToLower() + ",")) {
                            logger.Info(
                                $"Warning:  Outdated activation. This Activation ID {oAct.e2uk} (PEN {oAct.penUrl}, email {oAct.email}) does not have a corresponding Outlook account. Activation not imported");
                            missingAccountActivations.Add(oAct);
                        }
                }

                if (missingAccountActivations != null && missingAccountActivations.Count > 0) {
                    foreach (var oAct in missingAccountActivations)
                        activations.Remove(oAct);
                    missingAccountActivations = null;
                }
                SaveActivations();
            }
            // Each cleanup check saves the list again only when it reports a change.
            if (configInstance._oActivationsList.CheckForDuplicates())
                SaveActivations();
            if (configInstance._oActivationsList.CheckForUnknownPENs())
                SaveActivations();
        }

        public static void ResetNewInstallFlag() {
            configInstance._bIsNewInstall = false;
            if (onNewInstallCompleted != null) {
                // Handlers run on a new background STA thread, so they do not block the caller and
                // may show UI. A handler must not assume it runs on the caller's thread.
                var newThread = new Thread(NotifyNewInstallCompleted) {IsBackground = true};
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.Start();
            }
        }

        private static void NotifyNewInstallCompleted(object oArgs) {
            onNewInstallCompleted(configInstance, new EventArgs());
        }

        public static void UpdateActivationStatus(CActivation oAct, EMail2ActStatus eNewStatus) { }

        /// <summary>
        /// Writes all activations as a list under the current profile's accounts key. With none
        /// left, an empty list is written to clear the stored entries and false is returned, which
        /// tells RegisterActivation not to raise its event.
        /// </summary>
        internal static bool SaveActivations() {
            logger.Info("CConfig.SaveActivations :: starting..");
            if (CConfig.activations == null || CConfig.activations.count == 0) {
                logger.Info("Warning :: SaveActivations. There are no Activations to save. Removing all");
                CRegistry.SetCUValueList("accounts\\" + configInstance._sCurrentProfileName,
                    new Dictionary<string, string>());
                return false;
            }
            var activations = configInstance._oActivationsList.GetSerializedList();
            if (activations == null) {
                logger.Info(
                    "System Error. SaveActivations :: ActivationsList.GetSerializedList() returned an empty reference");
                return false;
            }
            CRegistry.SetCUValueList("accounts\\" + configInstance._sCurrentProfileName, activations);
            return true;
        }

        public static void SavePENs() {
            // Unlike SaveActivations, an empty PEN list writes nothing, so PENs saved earlier stay
            // in the registry.
            if (pens == null || pens.count == 0) {
                logger.Info("Warning :: SavePENs. There are no PENs to save");
                return;
            }
            var pnsLst = configInstance._oPENList.GetSerializedList();
            if (pnsLst == null) {
                logger.Info("System Error. SavePENs :: PENList.GetSerializedList() returned an empty reference");
                return;
            }
            CRegistry.SetCUValueList(@"services", pnsLst);
        }

        internal static void SaveAliasesCache() {
            #region Update SMTP Aliases cache
            // Each alias export is stored encrypted when non-empty. An empty export removes the
            // stored value, so the registry never keeps stale aliases.
            string strTmp = MapiHelper.ExportCachedSmtpDictionary();
            logger.Info("CConfig.SaveAliasesCache :: SMTP aliases data:\n" + strTmp);
            if (!string.IsNullOrEmpty(strTmp))
                CRegistry.SetCUValue("B3DV56KX", CCryptoEngine.Encrypt(strTmp));
            else
                CRegistry.RemoveCUValue("B3DV56KX");
            #endregion
            #region Update Addressbook Aliases cache
            strTmp = MapiHelper.ExportAddressbookAliasesList();
            logger.Info("CConfig.SaveAliasesCache :: AddressbookAliases data:\n" + strTmp);
            if (!string.IsNullOrEmpty(strTmp))
                CRegistry.SetCUValue("XK6POD3B", CCryptoEngine.Encrypt(strTmp));
            else
                CRegistry.RemoveCUValue("XK6POD3B");
            #endregion
        }

        public static bool SetCPGuid(string sCPGuid, out string sErr) {
            sErr = "";
            try {
                // The in-memory GUID is assigned before the registry write. If the write throws,
                // the new value still stays in memory and false is returned with the error
                // message.
                configInstance._sCPGuid = sCPGuid;
                CRegistry.SetCUValue("cpguid", CCryptoEngine.Encrypt(sCPGuid));
                return true;
            } catch (Exception ex) {
                logger.Info(ex, "SetCPGuid");
                sErr = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Updates memory and the registry value "root". It always returns true because errors are
        /// not caught here.
        /// </summary>
        public static bool SetRootFolder(string sFolder) {
            logger.Info(string.Format("CConfig.SetRootFolder :: Setting root folder at '{0}'", sFolder));
            configInstance._sRootUserFolder = sFolder;
            CRegistry.SetCUValue("root", sFolder);
            return true;
        }

        public static bool CheckFirstAction(EFirstActionTutorial eAction) {
            var prefs = AddinModule.Preferences;
            var hideAll = prefs.HideDidYouKnowTooltips;
            // FirstTimeActions is a bit mask with one bit per tutorial. For example, mask 0b0101
            // and action 0b0010: the bit is clear, so the mask becomes 0b0111, is saved, and the
            // tutorial is shown once. If tips are hidden, the bit is not set, so the tutorial can
            // still show after tips are enabled again.
            if ((prefs.FirstTimeActions & (int) eAction) != (int) eAction &&
                !hideAll) {
                logger.Info("Doing first actions.");
                prefs.FirstTimeActions |= (int) eAction;
                prefs.Save();
                logger.Info("Showing first actions.");
                frmFirstAction.ShowFirstAction(eAction);
                return true;
            }
            return false;
        }

        public static void SaveMsgInfo(CMessageKey oE2K, CEncoding oMsgInfo, CPEN oPEN, params string[] asEncodingKeys) {
            var name = oE2K.msgRefId;
            // An empty reference marks a new message. It gets a new GUID-named file in a per-PEN
            // storage folder under the message cache, and that path is written back into the key
            // so later calls update the same file.
            if (name.Length == 0) //New
            {
                var sStorageFolder = CfsHelper.GetStorageFolder(messageCacheFolder, oPEN.penGuid, 200);
                name = IOPath.Combine(sStorageFolder, Guid.NewGuid() + ".e2m");
                oE2K.msgRefId = name;
            }
            CfsHelper.UpdateEncoding(name, oMsgInfo, asEncodingKeys);
        }

        private void InitialSettings() {
            //Initialize Root Folder
            if (!CRegistry.ExistsCUKey())
                CRegistry.CreateCUKey();
            else {
                // The stored root folder is used only when it still exists on disk. Otherwise the
                // field stays empty and the default below is applied.
                var rootFolder = CRegistry.GetCUValue("root");
                if (Directory.Exists(rootFolder))
                    configInstance._sRootUserFolder = rootFolder;
            }

            // From here rootFolder is the static property, so it reflects each SetRootFolder call
            // made in this method.
            if (string.IsNullOrEmpty(rootFolder))
                SetRootFolder(IOPath.Combine(AddinModule.ApplicationDataPath, ROOT_USER_FOLDER));
            // Creates the root folder when missing. If that fails, the root moves to the local
            // application data path and IsLocalAppDataOnly is set. A second failure is logged and
            // rethrown, which aborts Init.
            if (!Directory.Exists(rootFolder)) {
                logger.Info(string.Format(
                    "CConfig.InitialSettings :: Root folder '{0}' does not exist. First install? Attempting to create it",
                    rootFolder));
                try {
                    Directory.CreateDirectory(rootFolder);
                } catch (Exception ex) {
                    var sRoaming = AddinModule.LocalApplicationDataPath;
                    logger.Info(ex, "CConfig.InitialSettings", string.Format(
                        "Cannot create RootFolder: '{0}'. Trying local user folder '{1}'", rootFolder, sRoaming));
                    SetRootFolder(IOPath.Combine(sRoaming, ROOT_USER_FOLDER));
                    IsLocalAppDataOnly = true;
                    try {
                        if (!Directory.Exists(rootFolder))
                            Directory.CreateDirectory(rootFolder);
                    } catch (Exception ex2) {
                        logger.Info(ex2, "CConfig.InitialSettings", string.Format(
                            "Cannot create RootFolder: '{0}'. Application cannot start!", rootFolder));
                        throw;
                    }
                }
            }
            // The data subfolder is created on every start, so folders built from dataFolder have
            // a parent that exists.
            if (!Directory.Exists(dataFolder)) Directory.CreateDirectory(dataFolder);
        }

        public bool IsLocalAppDataOnly { get; set; }

        /// <summary>
        /// Clears the lists on the current instance and drops the singleton. The next access builds
        /// an uninitialised instance, so Init and LoadEmail2Accounts must run again. Code that
        /// still holds the old lists keeps them.
        /// </summary>
        internal static void Reset() {
            configInstance._oCandidatePENs = null;
            configInstance._oActivationsList = null;
            configInstance._oSettings = null;
            configInstance._oPENList = null;
            _oConfigSingleton = null;
        }

        /// <summary>
        /// Returns the first activation with the same PEN GUID and exactly the same email, case
        /// included. This can be preAct itself when it is already in the list. Returns null when
        /// none matches.
        /// </summary>
        internal static CActivation FindAliasActivation(CActivation preAct) {
            foreach (var pair in activations.activationsList) {
                var temp = pair.Value;
                if (temp.penGuid == preAct.penGuid && temp.email == preAct.email)
                    return temp;
            }
            return null;
        }
    }
}
