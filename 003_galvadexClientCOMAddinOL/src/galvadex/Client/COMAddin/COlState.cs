/*
 * Keeps the add-in's session-wide Outlook state in one lazily created COlState instance and
 * exposes it through static properties and methods, most of which lock one shared object. Init
 * must run first with the AddinModule. It stores the module, works out the profile name and
 * Exchange mode, imports the alias caches saved in the registry, scans the COM add-ins and loads
 * the account dictionary. The account lookups reload that dictionary through
 * ReLoadSessionOlAccounts when they miss, and that call replaces the whole dictionary. GetE2MItem
 * finds the e2k signature in a mail body, strips the footer blocks and ties the item to an Outlook
 * account through GetOlAccountForMailItem. SetSelectedInspInfo and GetSelectedInspInfo pass
 * one-shot inspector data: reading it also resets it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NetDot = System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using torvelia.Client.ToolbarUi.Commands;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi.Resources;
using NLog;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using Newtonsoft.Json;
using Exception = System.Exception;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;
using galvadex.Client.COMAddin.OL.Implementation;
using Microsoft.Office.Core;

namespace galvadex.Client.COMAddin
{
    /// <summary>
    /// Holds the state shared by ribbon, explorer and inspector code for one Outlook session.
    /// Nearly every member is static and works on the single instance behind olStateInstance, so
    /// any thread that touches the add-in sees the same accounts, flags and cached folder names.
    /// </summary>
    public class COlState
    {
        /// <summary>
        /// Backing value for the static autoRefreshExAliases property. It is read and written only
        /// under _lockInstance.
        /// </summary>
        private Boolean _autoRefreshExAliases { get; set; }
        /// <summary>
        /// Reads the draft entry id under the shared lock, so the read never overlaps a writer that
        /// holds the same lock.
        /// </summary>
        public static string draftSaveEntryID
        {
            get { lock (_lockInstance) { return olStateInstance._sDraftSaveEntryID; } }
            set { lock (_lockInstance) { } }
        }

        /// <summary>
        /// Drops the references tied to the current AddinModule: the configuration is reset, the
        /// module is cleared and the loaded flag goes back to false. _iMajorOlVersion is not reset,
        /// so a version already parsed stays cached. hostVersion returns an empty string until Init
        /// stores a module again.
        /// </summary>
        public static void ResetADXReferences()
        {
            lock (_lockInstance)
            {
                CConfig.Reset();
                olStateInstance._adxModule = null;
                olStateInstance._bLoaded = false;
            }
        }

        #region singleton

        /// <summary>
        /// Creates the single instance on first access. Members that read _oOlStateSingleton
        /// directly (uploadAttachsInProgress, profileName, optionalVersionNotified and others) rely
        /// on this getter having already run once, because that field stays null until then.
        /// </summary>
        private static COlState olStateInstance
        {
            get
            {
                if (null == _oOlStateSingleton)
                {
                    lock (typeof(COlState))
                    {
                        _oOlStateSingleton = new COlState();
                    }
                }

                return _oOlStateSingleton;
            }
        }

        /// <summary>
        /// Sets the sentinel values the rest of the class tests. Empty folder names mean "not yet
        /// read", which makes the folder getters call PopulateDefaultFolders. A major version of -1
        /// means "not yet parsed". Null deployment flags read as false until Init fills them.
        /// </summary>
        private COlState()
        {
            _bLoaded = false;
            _bMultipleEmailMenu = false;
            _bNeedReloadMenus = false;
            _bNeedShowWelcomeDialog = false;
            _needReloadDefPENMenuIcon = false;
            _sSelectedItemId = string.Empty;
            _sInspIdRecordingVideo = string.Empty;
            _bOptionalVersionNotified = false;
            _sOLVersion = string.Empty;
            _iMajorOlVersion = -1;
            _sSentItemsFullFolderName = string.Empty;
            _sDraftsFullFolderName = string.Empty;
            _sOutboxFullFolderName = string.Empty;
            _sDeletedItemsFullFolderName = string.Empty;
            _sJunkEMailFullFolderName = string.Empty;
            _adxModule = null;
            _bPaneIsVisible = true;
            _autoRefreshExAliases = false;
            _isClickTwiceDeployed = _isClickOnceDeployed = null;
        }

        #endregion

        #region members, properties and methods

        #region very common properties

        /// <summary>
        /// Set once the add-in has finished loading. ResetADXReferences sets it back to false when
        /// the module is dropped.
        /// </summary>
        public static bool email2Loaded
        {
            get { lock (_lockInstance) { return olStateInstance._bLoaded; } }
            set { lock (_lockInstance) { olStateInstance._bLoaded = value; } }
        }

        /// <summary>
        /// Visibility flag for the add-in pane. The constructor starts it as true, and only this
        /// pair of accessors changes it.
        /// </summary>
        public static bool paneIsVisible
        {
            get { lock (_lockInstance) { return olStateInstance._bPaneIsVisible; } }
            set { lock (_lockInstance) { olStateInstance._bPaneIsVisible = value; } }
        }

        public static bool autoRefreshExAliases
        {
            get { lock (_lockInstance) { return olStateInstance._autoRefreshExAliases; } }
            set { lock (_lockInstance) { olStateInstance._autoRefreshExAliases = value; } }
        }

        /// <summary>
        /// Plain flag, guarded by the shared lock like its neighbours.
        /// </summary>
        public static bool multipleEmailMenu
        {
            get { lock (_lockInstance) { return olStateInstance._bMultipleEmailMenu; } }
            set { lock (_lockInstance) { olStateInstance._bMultipleEmailMenu = value; } }
        }

        /// <summary>
        /// Holds only the entry id string. e1mAlreadySelected compares this id with the EntryID of
        /// the item kept in _e1mSelectedItem, so both must be set for that check to succeed.
        /// </summary>
        public static string explorerSelectedItem // the stored id is used for tracking purposes only
        {
            get { lock (_lockInstance) { return olStateInstance._sSelectedItemId; } }
            set { lock (_lockInstance) { olStateInstance._sSelectedItemId = value; } }
        }

        
        /// <summary>
        /// The getter is private, so outside code reads the item through GetSelectedItem. The
        /// setter hands the item to the RcwHolder together with a name and location label that the
        /// holder receives at each store.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem SelectedItem
        {
            private get
            {
                return (Microsoft.Office.Interop.Outlook.MailItem)olStateInstance._e1mSelectedItem.Value; 
            } 
            set
            {
                olStateInstance._e1mSelectedItem.SetValue(
                    value,
                    nameof(SelectedItem),
                    @"E:\TFS-Build-09-Agent02-FastBuild\_work\12\s\ClientApps\OutlookAddin\OutlookToolbar\COlState.cs",
                    296);
            }
        }

        /// <summary>
        /// Returns SelectedItem.CopyRCW() instead of the held reference, so the caller works with a
        /// separate wrapper and the holder keeps its own.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem GetSelectedItem()
        {
            return SelectedItem.CopyRCW();
        }


        /// <summary>
        /// True only when a selected id is stored, is not empty, and equals the EntryID of the held
        /// mail item. For example, an id of "00AB" with a held item whose EntryID is "00AB" gives
        /// true; an empty id gives false before the item is touched.
        /// </summary>
        public static bool e1mAlreadySelected
        {
            get
            {
                lock (_lockInstance)
                {
                    return olStateInstance._e1mSelectedItem != null
                           && olStateInstance._sSelectedItemId != null
                           && olStateInstance._sSelectedItemId.Length > 0
                           && olStateInstance._sSelectedItemId == olStateInstance._e1mSelectedItem.Value.EntryID;
                }
            }
        }

        /// <summary>
        /// Stores the id string of the inspector given by the caller, under the shared lock.
        /// </summary>
        public static string inspIdRecordingVideo
        {
            get { lock (_lockInstance) { return olStateInstance._sInspIdRecordingVideo; } }
            set { lock (_lockInstance) { olStateInstance._sInspIdRecordingVideo = value; } }
        }

        /// <summary>
        /// Read-only here. The module is set by Init and cleared by ResetADXReferences, and
        /// hostVersion, userAgent, exchangeModeLive and the folder lookups all depend on it.
        /// </summary>
        public static AddinModule adxModule
        {
            get { lock (_lockInstance) { return olStateInstance._adxModule; } }
        }

        /// <summary>
        /// The getter parses the version lazily through GetMajorOlVersion while holding the lock.
        /// The setter overwrites the cached number, which stops any later parsing because the value
        /// is no longer negative.
        /// </summary>
        public static int majorOlVersion
        {
            get
            {
                lock (_lockInstance)
                { return GetMajorOlVersion(); }
            }
            set
            {
                lock (_lockInstance)
                {
                    olStateInstance._iMajorOlVersion = value;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers hold _lockInstance. It parses the first dot-separated
        /// part of HostVersion only when no version is cached and a module exists. A HostVersion of
        /// "16.0.0.1234" gives 16. Before Init it returns -1, which fails every "&gt;= 11" and
        /// "&gt;= 12" check in this class.
        /// </summary>
        private static int GetMajorOlVersion()
        {
            if (olStateInstance._iMajorOlVersion < 0 && olStateInstance._adxModule != null)
            {
                olStateInstance._iMajorOlVersion = Convert.ToInt32(
                                                       olStateInstance._adxModule.HostVersion.Split('.')[0]);
            }

            return olStateInstance._iMajorOlVersion;
        }
        /// <summary>
        /// Returns an empty string when no module is stored, instead of reading through a null
        /// module.
        /// </summary>
        public static string hostVersion
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._adxModule != null)
                    {
                        return olStateInstance._adxModule.HostVersion;
                    }
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Plain flag guarded by the shared lock.
        /// </summary>
        public static bool needReloadMenus
        {
            get { lock (_lockInstance) { return olStateInstance._bNeedReloadMenus; } }
            set { lock (_lockInstance) { olStateInstance._bNeedReloadMenus = value; } }
        }

        /// <summary>
        /// The setter owns the stored COM object. Before it stores the new value it detaches the
        /// old reference and releases it with Marshal.ReleaseComObject. Any code still holding the
        /// old value after a replacement or a null assignment works with a released RCW.
        /// </summary>
        public static _MailItem rightClickSelectedItem
        {
            get { lock (_lockInstance) { return olStateInstance._e1mRightClickSelectedItem; } }
            set
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._e1mRightClickSelectedItem != null)
                    {
                        _MailItem eTmp = olStateInstance._e1mRightClickSelectedItem;
                        olStateInstance._e1mRightClickSelectedItem = null;
                        Marshal.ReleaseComObject(eTmp);
                    }
                    olStateInstance._e1mRightClickSelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Same ownership rule as rightClickSelectedItem: storing a new item, or null, releases the
        /// COM reference held before.
        /// </summary>
        public static _MailItem uploadAttachSelectedItem
        {
            get { lock (_lockInstance) { return olStateInstance._e1mUploadAttachSelectedItem; } }
            set
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._e1mUploadAttachSelectedItem != null)
                    {
                        _MailItem eTmp = olStateInstance._e1mUploadAttachSelectedItem;
                        olStateInstance._e1mUploadAttachSelectedItem = null;
                        Marshal.ReleaseComObject(eTmp);
                    }
                    olStateInstance._e1mUploadAttachSelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Goes through _oOlStateSingleton rather than olStateInstance, so the singleton must
        /// already exist when this is first used.
        /// </summary>
        public static bool uploadAttachsInProgress
        {
            get { lock (_lockInstance) { return _oOlStateSingleton._bUploadAttachsInProgress; } }
            set { lock (_lockInstance) { _oOlStateSingleton._bUploadAttachsInProgress = value; } }
        }

        public static bool updateNotificationInProgress
        {
            get { lock (_lockInstance) { return _oOlStateSingleton._bUpdateNotificationInProgress; } }
            set { lock (_lockInstance) { _oOlStateSingleton._bUpdateNotificationInProgress = value; } }
        }

        /// <summary>
        /// Raised from the needReloadDefPENMenuIcon setter with the singleton as sender and null
        /// event args.
        /// </summary>
        public static event EventHandler OnDefaultPENIconChange;

        /// <summary>
        /// The event fires only when true is stored. It fires inside the lock, so handlers run
        /// while _lockInstance is held. Monitor locks are re-entrant, so a handler on the same
        /// thread can read other COlState properties. Other threads block until the handlers
        /// return.
        /// </summary>
        public static bool needReloadDefPENMenuIcon
        {
            get { lock (_lockInstance) { return olStateInstance._needReloadDefPENMenuIcon; } }
            set
            {
                lock (_lockInstance)
                {
                    olStateInstance._needReloadDefPENMenuIcon = value;
                    if (value && OnDefaultPENIconChange != null)
                    {
                        OnDefaultPENIconChange(olStateInstance, null);
                    }
                }
            }
        }

        /// <summary>
        /// Read and written through _oOlStateSingleton, so the instance must exist first.
        /// </summary>
        public static bool optionalVersionNotified
        {
            get { lock (_lockInstance) { return _oOlStateSingleton._bOptionalVersionNotified; } }
            set { lock (_lockInstance) { _oOlStateSingleton._bOptionalVersionNotified = value; } }
        }

        #endregion

        #region not-so-common properties and methods

        /// <summary>
        /// Unlike its neighbours this is an instance property. It still locks the static
        /// _lockInstance.
        /// </summary>
        public bool needShowWelcomeDialog
        {
            get { lock (_lockInstance) { return _bNeedShowWelcomeDialog; } }
            set { lock (_lockInstance) { _bNeedShowWelcomeDialog = value; } }
        }

        /// <summary>
        /// Init fills this with the diagnostics text it also writes to the log.
        /// </summary>
        public static string startingSessionInfo
        {
            get { lock (_lockInstance) { return olStateInstance._sStartingSessionInfo; } }
            set { lock (_lockInstance) { olStateInstance._sStartingSessionInfo = value; } }
        }

        /// <summary>
        /// Cached Exchange connection mode. Init sets it from the session, and exchangeModeLive
        /// refreshes it. Reading it does not query Outlook.
        /// </summary>
        public static OlExchangeConnectionMode exchangeMode
        {
            get { lock (_lockInstance) { return olStateInstance._eExMode; } }
            set { lock (_lockInstance) { olStateInstance._eExMode = value; } }
        }

        /// <summary>
        /// Tests only the cached mode. Any value other than the four offline or disconnected modes
        /// counts as connected, so olNoExchange, which is stored for hosts below version 11, also
        /// gives true.
        /// </summary>
        public static Boolean isExchangeModeConnected
        {
            get { lock (_lockInstance) {
                return ((olStateInstance._eExMode != OlExchangeConnectionMode.olCachedOffline)
                    && (olStateInstance._eExMode != OlExchangeConnectionMode.olCachedDisconnected)
                    && (olStateInstance._eExMode != OlExchangeConnectionMode.olDisconnected)
                    && (olStateInstance._eExMode != OlExchangeConnectionMode.olOffline)); }
            }
        }


        /// <summary>
        /// Queries the live session on each read and writes the result back into the cached mode
        /// that exchangeMode and isExchangeModeConnected return. Hosts below major version 11
        /// always get olNoExchange. The Session namespace is released in finally even when the read
        /// throws. The getter reads through the stored module, so Init must have run.
        /// </summary>
        public static OlExchangeConnectionMode exchangeModeLive
        {
            get
            {
                lock (_lockInstance)
                {
                    NameSpace oNS = null;
                    try
                    {
                        oNS = olStateInstance._adxModule.outlookApp.Session;

                        if (GetMajorOlVersion() >= 11)
                        {
                            olStateInstance._eExMode = oNS.ExchangeConnectionMode;
                        }
                        else
                        {
                            olStateInstance._eExMode = OlExchangeConnectionMode.olNoExchange;
                        }
                        return olStateInstance._eExMode;
                    }
                    finally
                    {
                        if (oNS != null)
                        {
                            Marshal.ReleaseComObject(oNS);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read and written through _oOlStateSingleton, so the instance must already exist. Init
        /// fills it before CConfig.Init and the account loading use it.
        /// </summary>
        public static string profileName
        {
            get { lock (_lockInstance) { return _oOlStateSingleton._sProfileName; } }
            set { lock (_lockInstance) { _oOlStateSingleton._sProfileName = value; } }
        }

        /// <summary>
        /// Casts the active window to Inspector with "as", so an explorer window or no window gives
        /// null and therefore false. The reference is added to a CComContainer, which the using
        /// block disposes before the method returns.
        /// </summary>
        public static Boolean isInspectorActive()
        {
            lock (_lockInstance)
            {
                using (var oCom = new CComContainer())
                {
                    Microsoft.Office.Interop.Outlook.Inspector oInspector;
                    oCom.Add(
                        oInspector = AddinModule.CurrentInstance.outlookApp.ActiveWindow() as Microsoft.Office.Interop.Outlook.Inspector,
                        nameof(isInspectorActive),
                        @"E:\TFS-Build-09-Agent02-FastBuild\_work\12\s\ClientApps\OutlookAddin\OutlookToolbar\COlState.cs",
                        697);
                    return oInspector != null;
                }
            }
        }

        /// <summary>
        /// Plain flag guarded by the shared lock.
        /// </summary>
        public static Boolean isInteractiveSession
        {
            get { lock (_lockInstance) { return olStateInstance._bIsInteractiveSession; } }
            set { lock (_lockInstance) { olStateInstance._bIsInteractiveSession = value; } }
        }

        /// <summary>
        /// Init sets this from its scan of the COM add-in descriptions.
        /// </summary>
        public static Boolean isUsingOutlookConnector
        {
            get { lock (_lockInstance) { return olStateInstance._bIsUsingOutlookConnector; } }
            set { lock (_lockInstance) { olStateInstance._bIsUsingOutlookConnector = value; } }
        }

        /// <summary>
        /// The getter reads _oOlStateSingleton and the setter goes through olStateInstance. Init
        /// sets it from the host's ProductCode, and the account loading and the pending-account
        /// hash use it.
        /// </summary>
        public static string olProductCode
        {
            get { lock (_lockInstance) { return _oOlStateSingleton._sOlProductCode; } }
            set { lock (_lockInstance) { olStateInstance._sOlProductCode = value; } }
        }

        /// <summary>
        /// Plain data for one detected connector add-in. needNotification combines its flags so
        /// that callers show a notice only once.
        /// </summary>
        public class OlSocialConnector
        {
            /// <summary>
            /// A default instance describes a connector that is not installed, so needNotification
            /// is false.
            /// </summary>
            public OlSocialConnector()
            {
                isInstalled = false;
                isConnected = false;
                name = "";
                guid = "";
                progId = "";
                notified = false;
            }

            /// <summary>
            /// Built from a matching COM add-in entry, so it is marked installed. Connected status
            /// comes from the add-in's Connect value.
            /// </summary>
            public OlSocialConnector(string sName, string sGuid, string sProgId, Boolean bConnected)
            {
                name = sName;
                guid = sGuid;
                progId = sProgId;
                isConnected = bConnected;
                isInstalled = true;
                notified = false;
            }

            public Boolean isInstalled;
            public Boolean isConnected;
            public string name;
            public string guid;
            public string progId;
            public Boolean notified;

            /// <summary>
            /// True only while the connector is installed, connected and not yet marked notified.
            /// OlSocialConnectorMarkAsNotified turns it off for the rest of the session.
            /// </summary>
            public Boolean needNotification
            {
                get { return (isInstalled && isConnected && !notified); }
            }
        }

        /// <summary>
        /// Writes through the stored connector without creating one. Reading olSocialConnector
        /// first guarantees that a connector object exists.
        /// </summary>
        public static void OlSocialConnectorMarkAsNotified()
        {
            lock (_lockInstance)
            {
                olStateInstance._olSocialConnector.notified = true;
            }
        }

        /// <summary>
        /// Creates a default, not-installed connector on first read when Init found none, so
        /// callers can test its flags without a null check.
        /// </summary>
        public static OlSocialConnector olSocialConnector
        {
            get
            {
                lock (_lockInstance)
                {
                    if (_oOlStateSingleton._olSocialConnector == null)
                    {
                        _oOlStateSingleton._olSocialConnector = new OlSocialConnector();
                    }

                    return _oOlStateSingleton._olSocialConnector;
                }
            }
            set
            {
                lock (_lockInstance)
                {
                    olStateInstance._olSocialConnector = value;
                }
            }
        }

        public static string toolbarVersionStr
        {
            get
            {
                Version sVers = toolbarVersion;

                if (sVers == null)
                {
                    return string.Empty;
                }
                else
                {
                    return sVers.ToString(4);
                }
            }
        }

        /// <summary>
        /// Read once from the executing assembly's name and cached for the session.
        /// </summary>
        public static System.Version toolbarVersion
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._toolbarVersion == null)
                    {
                        olStateInstance._toolbarVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    }
                    return olStateInstance._toolbarVersion;
                }
            }
        }

        /// <summary>
        /// Serialises the security-warning calls on _secManLock, which is separate from
        /// _lockInstance, so the account and flag accessors do not wait on these calls.
        /// </summary>
        internal static Boolean DisableSecWarnOOMSafe()
        {
            lock (_secManLock)
            {
                return DisableSecWarnOOMUnsafe();
            }
        }

        internal static Boolean DisableSecWarnOOMUnsafe()
        {
            return true;
        }

        /// <summary>
        /// Counterpart of DisableSecWarnOOMSafe, taking the same _secManLock.
        /// </summary>
        internal static void EnableSecWarnOOMSafe()
        {
            lock (_secManLock)
            {
                EnableSecWarnOOMUnsafe();
            }
        }

        internal static void EnableSecWarnOOMUnsafe()
        {
        }

        /// <summary>
        /// Forwards to the module only after Init has stored one. Before that the call does
        /// nothing.
        /// </summary>
        internal static void DisableSecWarning()
        {
            if (olStateInstance != null)
            {
                if (olStateInstance._adxModule != null)
                {
                    olStateInstance._adxModule.DisableSecWarning();
                }
            }
        }

        /// <summary>
        /// Counterpart of DisableSecWarning. It also does nothing while no module is stored.
        /// </summary>
        internal static void EnableSecWarning()
        {
            if (olStateInstance != null)
            {
                if (olStateInstance._adxModule != null)
                {
                    olStateInstance._adxModule.EnableSecWarning();
                }
            }
        }

        /// <summary>
        /// Filled by ReLoadSessionOlAccounts from the loaded accounts. An empty value is logged on
        /// every read but still returned, so callers must handle an empty string or null.
        /// </summary>
        public static string defaultEmailAddress
        {
            get
            {
                lock (_lockInstance)
                {
                    if (string.IsNullOrEmpty(_oOlStateSingleton._sDefaultEmailAddress))
                    {
                        logger.Info("Warning. ColState.defaultEmailAddress is empty");
                    }
                    return _oOlStateSingleton._sDefaultEmailAddress;
                }
            }
        }

        /// <summary>
        /// Same pattern as defaultEmailAddress: set during account loading and logged when empty.
        /// </summary>
        public static string defaultAccountName
        {
            get
            {
                lock (_lockInstance)
                {
                    if (string.IsNullOrEmpty(_oOlStateSingleton._sDefaultAccountName))
                    {
                        logger.Info("Warning. ColState.defaultAccountName is empty");
                    }
                    return _oOlStateSingleton._sDefaultAccountName;
                }
            }
        }

        /// <summary>
        /// Counts accounts whose accStatus equals the given status. A null or empty dictionary
        /// gives 0. It takes no lock, so callers hold _lockInstance.
        /// </summary>
        int GetStatusCount(EOlAccountStatus eStatus)
        {
            if (_accounts == null || _accounts.Count == 0)
            {
                return 0;
            }

            var iRetVal = 0;

            foreach (var it in _accounts.Values)
            {
                if (it.accStatus == eStatus)
                {
                    iRetVal++;
                }
            }

            return iRetVal;
        }

        /// <summary>
        /// The lock covers only fetching the reference. A reload clears the old dictionary and then
        /// replaces it, so code that keeps or iterates the returned dictionary can see it emptied
        /// or outdated.
        /// </summary>
        internal static Dictionary<string, COlAccount> accounts
        {
            get { lock (_lockInstance) { return olStateInstance._accounts; } }
        }

        /// <summary>
        /// Zero when no accounts have been loaded yet.
        /// </summary>
        public static int olAccountsCount
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._accounts == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return olStateInstance._accounts.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Adds both pending kinds. Two Pending accounts and one PendingExchange account give 3.
        /// </summary>
        public static int pendingAccountsCount 
        {
            get
            {
                lock (_lockInstance)
                {
                    //count pending smtp and ex
                    return olStateInstance.GetStatusCount(EOlAccountStatus.Pending) + olStateInstance.GetStatusCount(EOlAccountStatus.PendingExchange);
                }
            }
        }

        public static string olEmailAddressesList
        {
            get
            {
                lock (_lockInstance)
                {
                    var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                    if (olStateInstance._accounts == null || olStateInstance._accounts.Count == 0)
                    {
                        return "";
                    }
                    else
                    {
                        string sRetVal = "";

                        foreach (var it in olStateInstance._accounts.Values)
                        {
                            if (AddressResolver.IsValidSmtp(it.srcEmail))
                            {
                                sRetVal += it.srcEmail + ",";
                            }

                            if ((it.srcEmail != it.email))
                            {
                                sRetVal += it.email + ",";
                            }
                        }

                        CUtils.NormalizeCSVList(ref sRetVal);

                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return sRetVal;
                    }

                }
            }
        }

        /// <summary>
        /// Builds one "accType:name" entry per account, separated by commas, and passes the result
        /// through NormalizeCSVList like the address list.
        /// </summary>
        public static string olEmailAccountsList
        {
            get
            {
                lock (_lockInstance)
                {
                    var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                    if (olStateInstance._accounts == null || olStateInstance._accounts.Count == 0)
                    {
                        return "";
                    }
                    else
                    {
                        string sRetVal = "";

                        foreach (var it in olStateInstance._accounts.Values)
                        {
                            sRetVal += $"{it.accType}:{it.name},";
                        }

                        CUtils.NormalizeCSVList(ref sRetVal);

                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return sRetVal;
                    }

                }
            }
        }

        /// <summary>
        /// Checks the master address against each account's email field case-insensitively. When
        /// the dictionary is empty or has no match, it reloads accounts and checks again. Only
        /// after that does it try the identities against the comma list from olEmailAddressesList,
        /// which also contains srcEmail values. sMasterEmail is lowercased before any check, so a
        /// null argument throws. Nested calls take the same lock again, which Monitor allows on one
        /// thread.
        /// </summary>
        public static Boolean OlAccountEmailExists(string sMasterEmail, List<string> asIdentities)
        {
            lock (_lockInstance)
            {
                var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                sMasterEmail = sMasterEmail.ToLower();
                if (olStateInstance._accounts == null || olStateInstance._accounts.Count == 0)
                {
                    logger.Info("OlAccountEmailExists:: olStateInstance._accounts is null or empty?");
                    //WORKAROUND. For some unknown reason, the _accounts dictionary can some times contain no data. Trying to reload one more time.
                    ReLoadOlAccounts();
                }
                else
                {
                    foreach (var it in olStateInstance._accounts.Values)
                    {
                        if (it.email.ToLower() == sMasterEmail)
                        {
                            timedLog.WriteLog(new MethodsPerformanceLogModel
                            {
                                MethodName = MethodBase.GetCurrentMethod().Name,
                                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                            });
                            return true;
                        }
                    }

                    //NOT FOUND. RELOAD ALL ACC
                    logger.Info("OlAccountEmailExists:: Reloading accounts, because olStateInstance._accounts does not contain " + sMasterEmail);
                    ReLoadOlAccounts();
                }

                //recheck after reload
                if (olStateInstance._accounts == null || olStateInstance._accounts.Count == 0)
                {
                    logger.Info(" ** Configuration problem. This Outlook profile does not have any accounts created or the Toolbar has no access to this information");
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return false;
                }
                else
                {
                    foreach (var it in olStateInstance._accounts.Values)
                    {
                        if (it.email.ToLower() == sMasterEmail)
                        {
                            timedLog.WriteLog(new MethodsPerformanceLogModel
                            {
                                MethodName = MethodBase.GetCurrentMethod().Name,
                                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                            });
                            return true;
                        }
                    }

                    //try to match with any of given identities
                    if (asIdentities != null && asIdentities.Count > 0)
                    {
                        string sOlEmails = "," + olEmailAddressesList.ToLower() + ",";
                        foreach (var id in asIdentities)
                        {
                            if (sOlEmails.Contains("," + id.ToLower() + ","))
                            {
                                timedLog.WriteLog(new MethodsPerformanceLogModel
                                {
                                    MethodName = MethodBase.GetCurrentMethod().Name,
                                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                                });
                                return true;
                            }
                        }
                    }
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    logger.Info(" ** Configuration problem. This Outlook profile does not have an account that matches any of the identities for the given activation");
                    return false;
                }
            }
        }

        /// <summary>
        /// Account names are looked up in lower case, the same form every lookup and insert in this
        /// class uses. An unknown name returns an empty string. The method reads the dictionary
        /// directly, so it must have been loaded.
        /// </summary>
        public static string GetOlEmailAddressForAccount(string sAccountName)
        {
            lock (_lockInstance)
            {
                sAccountName = sAccountName.ToLower();
                if (olStateInstance._accounts.ContainsKey(sAccountName))
                {
                    return olStateInstance._accounts[sAccountName].email;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Matches the address case-insensitively against each account's name, userId or srcEmail.
        /// When nothing matches it reloads the accounts, and it makes at most two passes with a
        /// reload after each miss. Only the first match is examined. It is returned when its status
        /// is Authorized, AutoConfirmed or Pending. For Exchange accounts it is also returned when
        /// one of its address book aliases equals the address, or when it is PendingExchange and
        /// its userId or name equals the address. Any other case returns null.
        /// </summary>
        internal static COlAccount GetOlAccountFromEmailAddress(string sEmail)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            if (string.IsNullOrEmpty(sEmail))
            {
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return null;
            }

            sEmail = sEmail.ToLower();
            COlAccount[] accArray = null;
            const int TRY_COUNT = 2;
            for (int tryNum = 0; tryNum < TRY_COUNT; tryNum++)
            {
                // The dictionary is read without taking _lockInstance, so a reload on another
                // thread can change what this query sees.
                accArray = olStateInstance._accounts
                                            .Where(acc =>
                                                string.Equals(acc.Value.name, sEmail, StringComparison.InvariantCultureIgnoreCase)
                                                || string.Equals(acc.Value.userId, sEmail, StringComparison.InvariantCultureIgnoreCase)
                                                || string.Equals(acc.Value.srcEmail, sEmail, StringComparison.InvariantCultureIgnoreCase)
                                            )
                                            .Select(acc => acc.Value)
                                            .ToArray();

                if (accArray.Any())
                {
                    break;
                }
                else
                {
                    ReLoadOlAccounts();
                }
            }

            var retVal = accArray.FirstOrDefault();

            if (retVal != null)
            {
                // Lowercased copies of the account's userId and name are used to look up the alias
                // table and for the PendingExchange comparison with the already lowercased
                // address.
                string sOlAccId = retVal.userId.ToLower();
                string sOlAccName = retVal.name.ToLower();

                if (retVal.accStatus == EOlAccountStatus.Authorized || retVal.accStatus == EOlAccountStatus.AutoConfirmed)
                {
                    logger.Info("GetOlAccountFromEmailAddress :: Found OL account userid '{0}' for email address '{1}' ({2})", retVal.userId, sEmail, retVal.accStatus);
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return retVal;
                }
                else if (retVal.accStatus == EOlAccountStatus.Pending)
                {
                    logger.Info("GetOlAccountFromEmailAddress :: Found PENDING OL account userid '{0}' for email address '{1}'", retVal.userId, sEmail);
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return retVal;
                }
                // TFS #13179 : Handle this scenario as well as the scenario where the email address resolves to an exchange user plus alias to this email
                else if (retVal.accType == EOlAccountType.EX || sOlAccId.Contains("cn="))
                {
                    //array of exch aliases
                    List<string> aAliases = null;
                    if (MapiHelper.addressbookAliases.ContainsKey(sOlAccId))
                    {
                        aAliases = MapiHelper.addressbookAliases[sOlAccId];
                    }
                    else if (MapiHelper.addressbookAliases.ContainsKey(sOlAccName))
                    {
                        aAliases = MapiHelper.addressbookAliases[sOlAccName];
                    }

                    if (aAliases != null && aAliases.Count > 0)
                    {
                        foreach (string sAlias in aAliases)
                        {
                            if (sAlias.ToLower() == sEmail)
                            {
                                logger.Info("GetOlAccountFromEmailAddress :: Found OL account userid '{0}' for email address '{1}' via alias '{2}'", retVal.userId, sEmail, sAlias);
                                timedLog.WriteLog(new MethodsPerformanceLogModel
                                {
                                    MethodName = MethodBase.GetCurrentMethod().Name,
                                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                                });
                                return retVal;
                            }
                        }
                    }

                    // Reached only when no alias matched. A PendingExchange account is accepted
                    // when its own id or name equals the address.
                    if (retVal.accStatus == EOlAccountStatus.PendingExchange && (sOlAccId == sEmail || sOlAccName == sEmail))
                    {
                        logger.Info("GetOlAccountFromEmailAddress :: Found PENDING EX OL account userid '{0}' for email address '{1}'", retVal.userId, sEmail);
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return retVal;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes the Exchange mode from the live session first and then reloads with no session
        /// object, so Accounts.Load gets its data itself. It always returns an empty string.
        /// </summary>
        public static string ReLoadOlAccounts()
        {
            var timedLog = new PerformanceLogging();
            logger.Info(" . detecting ex mode");
            ReLoadSessionOlAccounts(exchangeModeLive, null);
            timedLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return "";
        }

        /// <summary>
        /// Holds _lockInstance for the whole reload. An existing dictionary is cleared in place
        /// before loading, so other holders of that dictionary see it empty. A successful load then
        /// replaces it with the new one. If loading throws, the exception is only logged, _accounts
        /// stays empty, and the method still returns true.
        /// </summary>
        internal static bool ReLoadSessionOlAccounts(OlExchangeConnectionMode eExMode, NameSpace mapiSession)
        {
            lock (_lockInstance)
            {
                var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                var bRetVal = true;
                var isNew = false;

                string sExistingHash = null;

                if (olStateInstance._accounts == null)
                {
                    olStateInstance._accounts = new Dictionary<string, COlAccount>();
                    isNew = true;
                }
                else
                {
                    // Only the first pending account's hash is kept, and in this method it is used
                    // only in the log line below.
                    foreach (var it in olStateInstance._accounts.Values) //save hash of the first account in status "Pending"
                    {
                        if ((it.accStatus == EOlAccountStatus.Pending) || (it.accStatus == EOlAccountStatus.PendingExchange))
                        {
                            sExistingHash = it.GetPendingAccountHash(olStateInstance._sOlProductCode);
                            break;
                        }
                    }

                    olStateInstance._accounts.Clear();
                }

                logger.Info(" >> ReLoadOlAccounts :: EXISTING list isNew? {0}, existingHash? {1}", isNew, sExistingHash);
                try
                {
                    if (eExMode == OlExchangeConnectionMode.olCachedDisconnected)
                    {
                        logger.Info(" >> ReLoadOlAccounts :: Exchange mode CachedDisconnected detected");
                    }

                    // Loads accounts for the current host version, profile and product code.
                    // Passing null as mapiSession is allowed, as ReLoadOlAccounts does.
                    var olAccs = new Accounts();
                    olAccs.Load(
                        olStateInstance._adxModule.HostVersion,
                        olStateInstance._sProfileName,
                        olStateInstance._sOlProductCode,
                        eExMode,
                        !AddinModule.Preferences.RuntimeOps.DisableGSyncSupport,
                        mapiSession);

                    if (olAccs.olAccounts == null ||  olAccs.olAccounts.Count == 0)
                    {
                        logger.Info(" >> ReLoadOlAccounts :: System error.  Accounts list cannot be determined");
                    }
                    else if (olAccs.pendingAccountsCount > 0 || olAccs.pendingExAccountsCount > 0)
                    {
                        logger.Info(" >> ReLoadOlAccounts :: Warning. There are PENDING Accounts in the NEW list (count: '{0}')", olAccs.pendingExAccountsCount);
                    }

                    logger.Info(" >> ReLoadOlAccounts :: Updating OL Accounts cache");
                    // The registry cache is written before _accounts changes, from the same new
                    // list that becomes the in-memory dictionary.
                    CConfig.UpdateCachedOlAccounts(olStateInstance._sOlProductCode, olAccs.olAccounts);

                    olStateInstance._accounts = olAccs.olAccounts;

                    logger.Info(" >> ReLoadOlAccounts :: getting default email");
                    // The defaults are replaced only on a successful load. After a failure the
                    // values from the previous load remain.
                    _oOlStateSingleton._sDefaultEmailAddress = olAccs.DefaultEmail;
                    logger.Info(" >> ReLoadOlAccounts :: getting default account");
                    _oOlStateSingleton._sDefaultAccountName = olAccs.DefaultAccount;
                    logger.Info(" >> ReLoadOlAccounts :: reloadAccounts done");
                }
                catch (Exception exOuter)
                {
                    logger.Info(exOuter);
                }

                timedLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                return bRetVal;
            }
        }

        /// <summary>
        /// Resets both in-memory alias caches in MapiHelper and then saves the alias and account
        /// caches through CConfig, so the reset state is also saved.
        /// </summary>
        internal static void RemoveAliasesCache()
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            logger.Info("Resetting cached SMTP dictionary");
            MapiHelper.ResetCachedSmtpDictionary();
            logger.Info("Resetting cached EX address book");
            MapiHelper.ResetAddressbookAliasesList();
            CConfig.SaveAliasesCache();
            CConfig.SaveCachedOlAccounts();
            timedLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Rebuilds the address book aliases in MapiHelper and saves them through
        /// CConfig.SaveAliasesCache, the same caches Init imports on the next start.
        /// </summary>
        public static void RefreshExchangeAliases()
        {
            //refresh cache and also save them to registry
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            MapiHelper.RefreshAddressbookAliases();
            CConfig.SaveAliasesCache();
            timedLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

        }

        /// <summary>
        /// Built on each read from the OS platform and version, toolbar version, CLR version, host
        /// version and the cached Exchange mode as an integer. It reads adxModule.HostVersion
        /// directly, so it needs Init to have stored a module.
        /// </summary>
        public static string userAgent
        {
            get
            {
                return string.Format(
                    "Mozilla/4.0 (compatible;) galvadex Toolbar (Windows; {0}/{1}; rv:{2}; .NET CLR {3}; hv:{4}/{5};)",
                    Environment.OSVersion.Platform,
                    Environment.OSVersion.Version,
                    toolbarVersionStr,
                    Environment.Version,
                    adxModule.HostVersion,
                    (int)exchangeMode);
            }
        }

        /// <summary>
        /// GetValueOrDefault turns the null left by the constructor into false, so the value is
        /// false until Init records the real detection result.
        /// </summary>
        public static Boolean isClickOnceDeployed
        {
            get
            {
                lock (_lockInstance)
                {
                    return olStateInstance._isClickOnceDeployed.GetValueOrDefault(false);
                }
            }
        }

        /// <summary>
        /// Same as isClickOnceDeployed, filled from IsMSINetworkDeployed in Init.
        /// </summary>
        public static Boolean isClickTwiceDeployed
        {
            get
            {
                lock (_lockInstance)
                {
                    return olStateInstance._isClickTwiceDeployed.GetValueOrDefault(false);
                }
            }
        }

        public static string CheckLocalAddressBooksForExID(string sExchangeID)
        {
            return null;
        }

        /// <summary>
        /// Order matters. The module is stored first so that majorOlVersion can parse HostVersion.
        /// The profile name must be known before CConfig.Init and the account reload. Accounts are
        /// loaded with the session obtained here before finally releases it. Any exception is
        /// logged and gives false. Each call adds another certificate callback because the delegate
        /// is attached with +=.
        /// </summary>
        public static Boolean Init(AddinModule adxMod, string sADXVersion)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            NameSpace sess = null;
            AddressEntry exUser = null;
            AddressEntries exCollection = null;
            COMAddIns colAddIns = null;
            COMAddIn toolbarAddIn = null;
            AddressLists addressLists = null;
            AddressList addressList = null;

            // This is a callback that will be invoked whenever the .NET framework
            // detects an invalid certificate.
            CHttpPostRequest.CertificateApprovalCallback += delegate (
                string address,
                X509Certificate certificate,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors)
            {
                bool isSelfSigned;
                bool isNameMismatch;
                bool isRootOrAuthCorrupted;

                // ValidateCertificate sorts the chain and policy errors into three flags:
                // self-signed, host name mismatch, and a problem with the root or authority.
                CHttpPostRequest.ValidateCertificate(
                    chain,
                    sslPolicyErrors,
                    out isSelfSigned,
                    out isNameMismatch,
                    out isRootOrAuthCorrupted);

                // With AllowSecureDebug set the callback returns 0 whatever the flags say.
                // Otherwise any one raised flag gives -1, and a certificate with none raised gives
                // 0.
                if (AddinModule.Preferences.RuntimeOps.AllowSecureDebug)
                {
                    return 0;
                }

                if (isSelfSigned || isNameMismatch || isRootOrAuthCorrupted)
                {
                    return -1;
                }

                return 0;
            };

            try
            {
                olStateInstance._adxModule = adxMod; // required for proper messages retrieval

                // The toolbar version string and the host version prefixed with "OL" become the
                // client id and version keys passed to CConfig.Init.
                string clientID = toolbarVersionStr;
                string sOlVersion = "OL" + adxMod.outlookApp.Version; // support for multiple Ol versions
                olProductCode = adxMod.outlookApp.ProductCode;
                logger.Info("obtaining ol session");
                sess = adxMod.outlookApp.Session;


                MapiHelper.majorOlVersion = majorOlVersion;

                logger.Info("obtaining profile name");
                // Hosts of major version 12 or higher expose CurrentProfileName, read here by late
                // binding through InvokeMember. Older hosts get the name from MAPIUtils instead.
                if (majorOlVersion >= 12)
                {
                    olStateInstance._sProfileName = (string)sess.GetType().InvokeMember("CurrentProfileName", BindingFlags.GetProperty, null, sess, null);
                }
                else
                {
                    olStateInstance._sProfileName = MAPIUtils.Mapi.GetProfileName();
                }

                logger.Info("loading configuration from registry");
                CConfig.Init(clientID, sOlVersion, profileName);

                logger.Info("checking Ex mode");

                // Same rule as exchangeModeLive: below major version 11 the mode is recorded as
                // olNoExchange without asking the session.
                if (majorOlVersion >= 11)
                {
                    exchangeMode = sess.ExchangeConnectionMode;
                }
                else
                {
                    exchangeMode = OlExchangeConnectionMode.olNoExchange;
                }
                logger.Info(" > Ex mode: {0}", exchangeMode);

                //detect ClickOnce deployment
                var bIsClickOnceDeployed = adxMod.IsNetworkDeployed();
                var bIsClickTwiceDeployed = adxMod.IsMSINetworkDeployed();
                _oOlStateSingleton._isClickOnceDeployed = bIsClickOnceDeployed;
                _oOlStateSingleton._isClickTwiceDeployed = bIsClickTwiceDeployed;
                logger.Info(" > ClickOnce Deployment: {0}", bIsClickOnceDeployed);
                logger.Info($" > ClickTwice Deployment: {bIsClickTwiceDeployed}");
                logger.Info(" > olacc cache: \n" + CRegistry.GetCUValue(CConfig.profileAccountOpsStore, CConfig.olAccountsCacheStore));

                //extended configs
                var cachedSmtpDic = CRegistry.GetCUValue("B3DV56KX");

                if (!string.IsNullOrEmpty(cachedSmtpDic))
                {
                    logger.Info("cached smtp list: " + cachedSmtpDic);
                    try
                    {
                        MapiHelper.ImportCachedSmtpDictionary(CCryptoEngine.Decrypt(cachedSmtpDic));
                        logger.Info("cache smtp list loaded");
                    }
                    catch (Exception exImpCachEx)
                    {
                        logger.Info(exImpCachEx);
                    }
                }
                else
                {
                    logger.Info("cached smtp list: EMPTY");
                }

                var cachedExList = CRegistry.GetCUValue("XK6POD3B");

                if (!string.IsNullOrEmpty(cachedExList))
                {
                    logger.Info("cached exchange list: " + cachedExList);
                    try
                    {
                        MapiHelper.ImportAddressbookAliasesList(CCryptoEngine.Decrypt(cachedExList));
                        logger.Info("cached ex-alias list loaded");
                    }
                    catch (Exception exImpCachSmtp)
                    {
                        logger.Info(exImpCachSmtp);
                    }
                }

                var bOlConnectorNotFound = false;

                //detect most important COM objects
                logger.Info("retrieving list of COM addins");
                var sCOMs = "No COM objects detected (uh?)";
                colAddIns = adxMod.outlookApp.COMAddIns;

                if (colAddIns != null)
                {
                    sCOMs = colAddIns.Count.ToString() + " plugin(s) detected:";
                    // The COMAddIns collection is indexed from 1, and Item takes the index boxed
                    // in an object by reference. Each add-in object is released and nulled inside
                    // the loop, so finally only ever has the last one left to release.
                    for (var iCOM = 1; iCOM <= colAddIns.Count; iCOM++)
                    {
                        object objCOM = iCOM;
                        toolbarAddIn = colAddIns.Item(ref objCOM);

                        if (toolbarAddIn != null)
                        {
                            sCOMs += string.Format("\n   * {0} ({1}) - connected: {2}",
                                                   toolbarAddIn.Description,
                                                   toolbarAddIn.Guid,
                                                   toolbarAddIn.Connect);

                            //HARDCODED TRICK HERE
                            bOlConnectorNotFound = toolbarAddIn.Description.Contains("Microsoft Office Outlook Connector");

                            // A description containing this text replaces the default connector
                            // with one built from that add-in's description, Guid, ProgId and
                            // Connect state.
                            if (toolbarAddIn.Description.Contains("Microsoft Outlook Social Connector"))
                            {
                                _oOlStateSingleton._olSocialConnector = new OlSocialConnector(
                                    toolbarAddIn.Description,
                                    toolbarAddIn.Guid,
                                    toolbarAddIn.ProgId,
                                    toolbarAddIn.Connect);
                            }
                            Marshal.ReleaseComObject(toolbarAddIn);
                            toolbarAddIn = null;
                        }
                    }
                }
                _oOlStateSingleton._bIsUsingOutlookConnector = bOlConnectorNotFound;

                logger.Info("loading accounts");
                // Uses the session already obtained instead of letting the loader open its own.
                ReLoadSessionOlAccounts(exchangeMode, sess);

                //Log default user account.

                if (olAccountsCount == 0)
                {
                    try
                    {
                        logger.Info(
                                string.Format(
                                    "Default OL account: {0}",
                                    adxModule.outlookApp.Session.CurrentUser.Address));
                    }
                    catch (Exception exLogUser)
                    {
                        logger.Info(exLogUser);
                    }
                }

                AddinModule.Preferences.Load();

                // The same settings text goes to the log and to startingSessionInfo.
                var toolbarSettingsText = ToolbarDiagnostics.GenerateInitialSettingsText();
                logger.Info("\n *** Initial Settings ***\n" + toolbarSettingsText);
                startingSessionInfo = toolbarSettingsText;

                logger.Info("Done Init::try block.");

                return true;
            }
            catch (Exception exInit)
            {
                logger.Info(exInit, "COlState.Init");
                return false;
            }
            finally
            {
                // Releases whichever COM references are still set, on success and on failure
                // alike.
                logger.Info("Finally...");
                if (exCollection != null) Marshal.ReleaseComObject(exCollection);
                if (exUser != null) Marshal.ReleaseComObject(exUser);
                if (addressList != null) Marshal.ReleaseComObject(addressList);
                if (addressLists != null) Marshal.ReleaseComObject(addressLists);
                if (toolbarAddIn != null) Marshal.ReleaseComObject(toolbarAddIn);
                if (colAddIns != null) Marshal.ReleaseComObject(colAddIns);
                if (sess != null) Marshal.ReleaseComObject(sess);

                logger.Info("Done Init.");
            }
        }

        /// <summary>
        /// Simple static auto-property, with no lock and no link to the other members.
        /// </summary>
        public static string TimedLog { get; set; }

        public static event EventHandler OnInternetConnectionChange;

        /// <summary>
        /// Written by the network-change handler below, and guarded by the shared lock.
        /// </summary>
        public static Boolean isInternetAvailable
        {
            get
            {
                lock (_lockInstance)
                {
                    return _oOlStateSingleton._bIsInternetAvailable;
                }
            }

            set
            {
                lock (_lockInstance)
                {
                    _oOlStateSingleton._bIsInternetAvailable = value;
                }
            }
        }

        /// <summary>
        /// Stores the new availability and then raises OnInternetConnectionChange with the
        /// singleton as sender. The event is raised outside _lockInstance, because the setter's
        /// lock is released before it fires.
        /// </summary>
        private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetDot.NetworkAvailabilityEventArgs e)
        {
            logger.Info("System information :: Internet connection status has changed. Connected: " + e.IsAvailable);
            isInternetAvailable = e.IsAvailable;

            if (OnInternetConnectionChange != null)
            {
                OnInternetConnectionChange(olStateInstance, null);
            }
        }

        /// <summary>
        /// Returns an empty string for a null item, a non-mail item, an empty body, a body without
        /// the registration marker, or any exception. Otherwise it returns the value
        /// CE2mItem.FindE2Reg extracts from the body. The positions it reports are not used here.
        /// </summary>
        public static string GetE2mRegKey(_MailItem e1mItem)
        {
            lock (_lockInstance)
            {
                var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                try
                {
                    if ((e1mItem == null) || (e1mItem.Class != OlObjectClass.olMail))
                    {
                        logger.Info(string.Format("GetE2mRegKey :: e1mItem is null ({0}) or not mail item (type: {1})", e1mItem == null, e1mItem == null ? "n/a" : e1mItem.Class.ToString()));
                        return string.Empty;
                    }

                    // get body
                    var sBody = COlUtils.GetMailItemBody(e1mItem);

                    if (sBody == null || sBody.Length < 1)
                    {
                        logger.Info("GetE2mRegKey :: GetMailItemBody(e1mItem) returned null or empty body message");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return string.Empty;
                    }

                    var iPos1 = 0;
                    var iPos2 = 0;
                    string sIMReg = "";
                    if (CE2mItem.FindE2Reg(sBody, out iPos1, out iPos2, out sIMReg))
                    {
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return sIMReg;
                    }
                    else
                    {
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return string.Empty;
                    }
                }
                catch (Exception exGetE2mRegHash)
                {
                    logger.Info(exGetE2mRegHash);

                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same early exits as GetE2mRegKey, but it searches the body for the assisted activation
        /// key and logs the key when found.
        /// </summary>
        public static string GetE2mAssistedActKey(_MailItem e1mItem)
        {
            lock (_lockInstance)
            {
                var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
                try
                {
                    if ((e1mItem == null) || (e1mItem.Class != OlObjectClass.olMail))
                    {
                        logger.Info(string.Format("GetE2mAssistedActKey :: e1mItem is null ({0}) or not mail item (type: {1})", e1mItem == null, e1mItem == null ? "n/a" : e1mItem.Class.ToString()));
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return string.Empty;
                    }

                    // get body
                    var sBody = COlUtils.GetMailItemBody(e1mItem);

                    if (sBody == null || sBody.Length < 1)
                    {
                        logger.Info("GetE2mAssistedActKey :: GetMailItemBody(e1mItem) returned null or empty body message");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return string.Empty;
                    }

                    var iPos1 = 0;
                    var iPos2 = 0;
                    string sIMReg = "";
                    if (CE2mItem.FindE2AssistedActKey(sBody, out iPos1, out iPos2, out sIMReg))
                    {
                        logger.Info("GetE2mAssistedActKey :: Found AssistedKEY: " + sIMReg);
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return sIMReg;
                    }

                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return string.Empty;
                }
                catch (Exception exGetE2mAssistedActKey)
                {
                    logger.Info(exGetE2mAssistedActKey);
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Works from raw body text, so no account is resolved. A body without the e2k signature
        /// gives null, and so does a null result from FindEmail2Item. When the item reports
        /// rsAvailable, every footer block is stripped and the remaining text is stored as imBody,
        /// HTML-decoded when isHtml is true.
        /// </summary>
        internal static CE2mItem GetE2MItem(string sBody, Boolean isHtml)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            DebugLog.Log($"{nameof(GetE2MItem)}");
            using (var oCom = new CComContainer())
            {
                try
                {
                    // CreateInstance is called for its setup of the resolver for the current host
                    // version. This overload does not use the returned instance.
                    AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion);
                    if (string.IsNullOrEmpty(sBody))
                    {
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    // find galvadex e2k signature; if not present, message is not encrypted
                    var iPos1 = 0;
                    var iPos2 = 0;
                    CMessageKey oE2k;
                    Ee2mRetrievalStatus eRetrievalStatus;
                    if (!CE2mItem.FindE2K(sBody, out oE2k, out iPos1, out iPos2, out eRetrievalStatus))
                    {
                        logger.Warn("Cannot find an e2k signature in this message. Not secure.");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    string sNotificationEmailAddress = "";

                    var email2Item = CE2mItem.FindEmail2Item(sBody, sNotificationEmailAddress, false, null);

                    if (email2Item != null)
                    {
                        if (email2Item.e2K.sender.Length == 0 && sNotificationEmailAddress != null &&
                            sNotificationEmailAddress.Length > 0)
                        {
                            email2Item.notificationEmailAddress = sNotificationEmailAddress;
                        }
                    }
                    else
                    {
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null; // invalid mail
                    }

                    if (email2Item.retrievalStatus == Ee2mRetrievalStatus.rsAvailable)
                    {
                        // remove all the footers
                        if (CE2mItem.FindE2K(sBody, out iPos1, out iPos2))
                        {
                            // String.Remove takes a start index and a count, so FindE2K's second
                            // position is used as the length of the block to cut. The loop repeats
                            // until no footer block remains, so bodies that carry several blocks
                            // are fully cleaned.
                            sBody = sBody.Remove(iPos1, iPos2);
                            while (CE2mItem.FindE2K(sBody, out iPos1, out iPos2))
                            {
                                sBody = sBody.Remove(iPos1, iPos2);
                            }
                        }

                        // store original message before it slips away
                        OlBodyFormat eOlBodyFormat = isHtml ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
                        if ((eOlBodyFormat == OlBodyFormat.olFormatHTML) ||
                            (eOlBodyFormat == OlBodyFormat.olFormatRichText))
                        {
                            email2Item.imBodyFormat = EMail2Format.mfHtml;
                            email2Item.imBody = CHttpPostRequest.HtmlDecode(sBody);
                        }
                        else
                        {
                            email2Item.imBodyFormat = EMail2Format.mfText;
                            email2Item.imBody = sBody;
                        }
                    }

                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return email2Item;
                }
                catch (Exception exGetE2m)
                {
                    logger.Info(exGetE2m, "GetE2MItem");
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the address that identifies the mailbox for this item. Sent items use the
        /// sender; others use the received-by address, with GetSentAccountName as a fallback. The
        /// method gives up when neither an account name nor an address is found. The owning account
        /// comes from GetOlAccountForMailItem with pending accounts allowed. After FindEmail2Item
        /// the body is stripped of footer blocks as in the string overload, and the format comes
        /// from the mail item itself.
        /// </summary>
        internal static CE2mItem GetE2MItem(_MailItem e1mItem, Boolean bAllowExConvDialog = false)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            DebugLog.Log($"{nameof(GetE2MItem)}");
            using (var oCom = new CComContainer())
            {
                try
                {

                    // environment detection
                    var addrResolver = AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion);

                    if ((e1mItem == null) || (e1mItem.Class != OlObjectClass.olMail))
                    {
                        logger.Warn(string.Format("{0} :: e1mItem is null ({1}) or not a mail item (type: {2}", nameof(GetE2MItem), e1mItem == null, e1mItem?.Class.ToString() ?? "n/a"));
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    // get body
                    var sBody = COlUtils.GetMailItemBody(e1mItem);

                    if (string.IsNullOrEmpty(sBody))
                    {
                        logger.Warn($"{nameof(GetE2MItem)} :: {nameof(COlUtils.GetMailItemBody)}(e1mItem) returned null or empty body message");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    // find galvadex e2k signature; if not present, message is not encrypted
                    var iPos1 = 0;
                    var iPos2 = 0;
                    CMessageKey oE2k;
                    Ee2mRetrievalStatus eRetrievalStatus;

                    if (!CE2mItem.FindE2K(sBody, out oE2k, out iPos1, out iPos2, out eRetrievalStatus))
                    {
                        logger.Warn("Cannot find an e2k signature in this message. Not secure.");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    // True when either SentOn or ReceivedTime lies more than 100 years after now.
                    // The result feeds the third argument of FindEmail2Item.
                    var bCurrentUserIsReceiver = e1mItem.SentOn > DateTime.Now.AddYears(100)
                                                 || e1mItem.ReceivedTime > DateTime.Now.AddYears(100);

                    // IsSentItem returns a nullable bool, so "bSent == true" treats null the same
                    // as false in every test below.
                    bool? bSent = e1mItem.IsSentItem();

                    var bIsFileMsg = COlUtils.IsMailItemFromMsgFile(e1mItem);

                    string sAccName = "";
                    string sAccId = "";
                    string sEmailAddress = "";

                    ResolvedAddress rAddress = null;
                    if (e1mItem.EntryID == null)
                    {
                        logger.Warn("The mail item has no entryId.");
                    }
                    if (bSent == true && (bIsFileMsg || e1mItem.EntryID != null)) // bug 4153: Cannot use addressresolver.resolve when the mailitem.Enryid is null.
                    {
                        // Sender resolution for a sent item runs only for a .msg file or an item
                        // with an entry id. A sent item with neither falls through to the
                        // received-by branch.
                        rAddress = addrResolver.Resolve((Microsoft.Office.Interop.Outlook.MailItem)e1mItem, EResolveWhat.SenderOnly).FirstOrDefault();

                        if (rAddress != null && rAddress.IsResolved)
                        {
                            sEmailAddress = rAddress.PrimarySmtpAddress;
                        }
                    }
                    else
                    {
                        rAddress = addrResolver.Resolve((Microsoft.Office.Interop.Outlook.MailItem)e1mItem, EResolveWhat.ReceivedByOnly).FirstOrDefault();

                        if (rAddress != null && rAddress.IsResolved)
                        {
                            sEmailAddress = rAddress.PrimarySmtpAddress;
                        }

                        if (string.IsNullOrEmpty(sEmailAddress) ||
                            !CUtils.IsSingleEmailAddressValid(sEmailAddress)) // sometimes the received address is missing
                        {
                            logger.Warn(
                                $"Warning. {nameof(GetE2MItem)} :: Cannot determine valid SMTP email" +
                                $" address for real recipient. AccName: {sAccName}, PortalUser: {sEmailAddress}");
                        }
                    }

                    if (string.IsNullOrEmpty(sEmailAddress))
                    {
                        // Used only when resolution gave no address. It also fills sAccId and
                        // sAccName, which the account lookup below can use even when no valid
                        // address comes back.
                        if (MapiHelper.GetSentAccountName(e1mItem, out sAccId, out sAccName, out sEmailAddress) == false)
                        {
                            if (string.IsNullOrEmpty(sEmailAddress) || !CUtils.IsSingleEmailAddressValid(sEmailAddress)) // sometimes the received address is missing
                            {
                                logger.Warn($"Warning. {nameof(GetE2MItem)} :: Cannot determine valid SMTP" +
                                            $" email address (Sent: {bSent}). AccId: {sAccId}, AccName: {sAccName}, PortalUser: {sEmailAddress}");
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(sAccName) && string.IsNullOrWhiteSpace(sEmailAddress))
                    {
                        logger.Warn("The account name and email address are both null. Stopping because we cannot resolve.");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null;
                    }

                    logger.Debug($"Found email: {sEmailAddress}.");

                    // Pending accounts are allowed here (last argument true), so a pending match
                    // comes back instead of null.
                    var olAccount = GetOlAccountForMailItem(sAccName, sAccId, sEmailAddress, oE2k,
                          bSent == true, true);

                    if (olAccount == null)
                    {
                        // hazard: item is from a known account, but it's viewed by another account (shared destroy mail?)
                        if (string.IsNullOrEmpty(sAccName) && string.IsNullOrEmpty(sAccId) && !string.IsNullOrEmpty(sEmailAddress) && olAccountsCount > 0 && pendingAccountsCount > 0)
                        {
                            //try to find pending account
                            olAccount = accounts.Values.FirstOrDefault(account => account.accStatus == EOlAccountStatus.Pending || account.accStatus == EOlAccountStatus.PendingExchange);
                        }

                        if (olAccount == null)
                        {
                            logger.Info("Did not find an account matching " + sAccId + "/" + sAccName +
                                        " - pen guid: " + oE2k.penGuid + ". May be a shared sent item.");
                        }
                    }
                    else if (olAccount != null && olAccount.isPending && CMailClientAccount.IsExchangeFmt(sEmailAddress))
                    {
                        // Re-cache exchange accounts (when arriving a message from a just registered ex account #TFS 8967)
                        // This should only happen when processing a FORWARDED e2, when it's not possible to know
                        //   how the account address key was resolved by the sender.
                        ReLoadSessionOlAccounts(exchangeModeLive, null);
                        // After the reload the account is looked up again by address. A null
                        // result ends the method with null instead of going on with the pending
                        // account found earlier.
                        olAccount = GetOlAccountFromEmailAddress(sEmailAddress);

                        // Return to be consistent with callers who expect a null return value in case of failure
                        if (olAccount == null)
                        {
                            logger.Warn($"{nameof(GetE2MItem)} :: Cannot find OL account for reloaded email address {sEmailAddress}");
                            timedLog.WriteLog(new MethodsPerformanceLogModel
                            {
                                MethodName = MethodBase.GetCurrentMethod().Name,
                                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                            });
                            return null;
                        }
                    }

                    if (olAccount != null)
                    {
                        // Keeps the resolver result on the account so that later code can see how
                        // the address was obtained.
                        olAccount.ResolutionResult = rAddress;
                    }


                    // attempt to find the galvadex item
                    var email2Item = CE2mItem.FindEmail2Item(sBody, sEmailAddress, (!(bSent == true) && !bCurrentUserIsReceiver), olAccount);
                    email2Item.ReceivedById = e1mItem.GetReceivedByEntryId();
                    email2Item.SenderId = e1mItem.GetSenderEntryId();
                    email2Item.CurrentUserId = e1mItem.GetCurrentUserEntryId();

                    if (email2Item != null)
                    {
                        // The item's notification address is set only when the e2k carries no
                        // sender and an address was resolved.
                        if (email2Item.e2K.sender.Length == 0 && sEmailAddress != null && sEmailAddress.Length > 0)
                        {
                            email2Item.notificationEmailAddress = sEmailAddress;
                        }
                    }
                    else
                    {
                        logger.Info($"{nameof(GetE2MItem)} :: {nameof(CE2mItem.FindEmail2Item)}(e1mItem) returned null instance");
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return null; // invalid mail
                    }

                    // Only items reported as rsAvailable have their cleaned body stored for later
                    // use. Other retrieval states return the item without imBody being set here.
                    if (email2Item.retrievalStatus == Ee2mRetrievalStatus.rsAvailable)
                    {
                        logger.Info($"{nameof(GetE2MItem)} :: Found intro IM. Storing original content for later use");
                        // remove all the footers
                        if (CE2mItem.FindE2K(sBody, out iPos1, out iPos2))
                        {
                            sBody = sBody.Remove(iPos1, iPos2);
                            while (CE2mItem.FindE2K(sBody, out iPos1, out iPos2))
                            {
                                sBody = sBody.Remove(iPos1, iPos2);
                            }
                        }

                        // store original message before it slips away
                        OlBodyFormat eOlBodyFormat = COlUtils.GetMailFormat(e1mItem);
                        if ((eOlBodyFormat == OlBodyFormat.olFormatHTML) ||
                            (eOlBodyFormat == OlBodyFormat.olFormatRichText))
                        {
                            email2Item.imBodyFormat = EMail2Format.mfHtml;
                            email2Item.imBody = CHttpPostRequest.HtmlDecode(sBody);
                        }
                        else
                        {
                            email2Item.imBodyFormat = EMail2Format.mfText;
                            email2Item.imBody = sBody;
                        }
                    }
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return email2Item;

                }
                catch (Exception exGetE2mMsg)
                {
                    logger.Info(exGetE2mMsg, "GetE2MItem");
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return null;
                }
            }
        }

        /// <summary>
        /// With no name, the account is found by address alone. With a name, the lowercased name is
        /// tried in the dictionary, then again after a reload, then the address is tried. When the
        /// address finds a live account and both name and id are known, a copy of that account is
        /// added under the missing name for the rest of the session, until the next reload. Pending
        /// accounts are returned only when bAllowPendingAccounts is true.
        /// </summary>
        private static COlAccount GetOlAccountForMailItem(string sOlAccName, string sAccId, string sEmailAddress,
            CMessageKey oE2k, bool bIsSentItem, Boolean bAllowPendingAccounts = false)
        {
            var timedLog = new PerformanceLogging();
            COlAccount account = null;

            var bIsNamePresent = !string.IsNullOrWhiteSpace(sOlAccName);
            var bIsEmailPresent = !string.IsNullOrWhiteSpace(sEmailAddress);

            if (!bIsNamePresent && !bIsEmailPresent)
            {
                logger.Info("GetOlAccountForMailItem :: Account name and PortalUser address are both null. Returning null account.");
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return null;
            }

            if (!bIsNamePresent && bIsEmailPresent)
            {
                //attempt to search account by the given email
                logger.Info("GetOlAccountForMailItem :: Account name is null. Using email address to look up account.");
                account = GetOlAccountFromEmailAddress(sEmailAddress);
                if (account == null)
                {
                    logger.Info(string.Format("GetOlAccountForMailItem :: Cannot find OL account for email {0}",
                                        sEmailAddress ?? "null"));
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return null;
                }
            }
            else if (accounts != null)
            {
                // accounts is read again on each use, so after ReLoadOlAccounts the second lookup
                // sees the newly loaded dictionary.
                if (!string.IsNullOrEmpty(sOlAccName) && accounts.ContainsKey(sOlAccName.ToLower()))
                {
                    account = accounts[sOlAccName.ToLower()];
                }
                else
                {
                    logger.Info(string.Format(
                            "GetE2MItem :: Warning, the account name '{0}' does not exist in the cached list of accounts " +
                            "(old email? new OL account?) for email address '{1}'. Trying reloading accounts one more time.",
                            sOlAccName,
                            sEmailAddress));

                    ReLoadOlAccounts();
                    if (!string.IsNullOrEmpty(sOlAccName) && accounts.ContainsKey(sOlAccName.ToLower()))
                    {
                        account = accounts[sOlAccName.ToLower()];
                    }
                    else if (!string.IsNullOrEmpty(sEmailAddress))
                    {
                        logger.Info(string.Format(
                                "GetE2MItem :: Warning, the account name '{0}' does not exist in Outlook " +
                                "(old email?) for email address '{1}'.  Cannot process galvadex actions.",
                                sOlAccName,
                                sEmailAddress));
                        account = GetOlAccountFromEmailAddress(sEmailAddress);
                        if ((account != null) && (!string.IsNullOrEmpty(sOlAccName) && !string.IsNullOrEmpty(sAccId)))
                        {
                            logger.Info(string.Format(
                                "GetE2MItem :: Found live account '{0}' matching email address '{1}'. The missing account '{2}' will be cached for this session",
                                account.name,
                                sEmailAddress,
                                sOlAccName));
                            // The key is known to be absent at this point, because the lookup just
                            // above failed, so Add does not hit a duplicate. The new entry carries
                            // the matched account's userId and type with the name, id and address
                            // from the item.
                            accounts.Add(sOlAccName.ToLower(), new COlAccount(account.userId, sAccId, sOlAccName, sEmailAddress, account.accType));
                        }
                    }
                }

                if ((account != null) && (!string.IsNullOrEmpty(account.email)) && (string.IsNullOrEmpty(sEmailAddress)))
                {
                    sEmailAddress = account.email;
                }
                else if (account == null)
                {
                    logger.Info(string.Format(
                        "GetOlAccountForMailItem :: Cannot find OL account for account name {0} / email {1}",
                        sOlAccName ?? "null", sEmailAddress ?? "null"));
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return null;
                }
            }

            // Both pending kinds are handled the same way: the account is returned only when the
            // caller allows pending accounts, and null otherwise.
            if (account != null)
            {
                if (account.accStatus == EOlAccountStatus.Pending || account.accStatus == EOlAccountStatus.PendingExchange)
                {
                    logger.Info(string.Format("GetE2MItem :: Found PENDING OL account for email address {0}. Waiting for confirmation.", sEmailAddress));
                    if(bAllowPendingAccounts)
                    {
                        timedLog.WriteLog(new MethodsPerformanceLogModel
                        {
                            MethodName = MethodBase.GetCurrentMethod().Name,
                            MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                        });
                        return account;
                    }

                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return null;
                }
            }
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return account;
        }

        /// <summary>
        /// Each folder getter reads all five default folders through PopulateDefaultFolders when
        /// its own name is still empty. A name that could not be read stays empty, so the next
        /// access tries again.
        /// </summary>
        public static string sentItemsFullFoldername
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._sSentItemsFullFolderName == string.Empty)
                    {
                        olStateInstance.PopulateDefaultFolders();
                    }

                    return olStateInstance._sSentItemsFullFolderName;
                }
            }
        }

        /// <summary>
        /// Same lazy rule as sentItemsFullFoldername; one PopulateDefaultFolders call fills every
        /// folder name.
        /// </summary>
        public static string draftsFullFoldername
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._sDraftsFullFolderName == string.Empty)
                    {
                        olStateInstance.PopulateDefaultFolders();
                    }

                    return olStateInstance._sDraftsFullFolderName;
                }
            }
        }

        /// <summary>
        /// Same lazy rule as the other folder getters.
        /// </summary>
        public static string outboxFullFoldername
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._sOutboxFullFolderName == string.Empty)
                    {
                        olStateInstance.PopulateDefaultFolders();
                    }

                    return olStateInstance._sOutboxFullFolderName;
                }
            }
        }

        /// <summary>
        /// Same lazy rule as the other folder getters.
        /// </summary>
        public static string deletedItemsFullFoldername
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._sDeletedItemsFullFolderName == string.Empty)
                    {
                        olStateInstance.PopulateDefaultFolders();
                    }

                    return olStateInstance._sDeletedItemsFullFolderName;
                }
            }
        }

        /// <summary>
        /// Same lazy rule as the other folder getters.
        /// </summary>
        public static string junkEMailFullFolderName
        {
            get
            {
                lock (_lockInstance)
                {
                    if (olStateInstance._sJunkEMailFullFolderName == string.Empty)
                    {
                        olStateInstance.PopulateDefaultFolders();
                    }

                    return olStateInstance._sJunkEMailFullFolderName;
                }
            }
        }

        /// <summary>
        /// Does nothing without a module and host application, which leaves the names empty. Each
        /// folder's full name is lowercased and prefixed with two backslashes, the C# literal
        /// "\\\\". A full name "Root\Drafts" is stored as "\\root\drafts". eDefaultFolderType
        /// records which folder was being read, so the log names the step that failed.
        /// </summary>
        private void PopulateDefaultFolders()
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            if ((_adxModule == null) || (_adxModule.outlookApp == null))
            {
                return;
            }

            _NameSpace eNS = null;
            MAPIFolder eDefaultFolder = null;

            var eDefaultFolderType = "(none)";
            try
            {
                eNS = _adxModule.outlookApp.GetNamespace("MAPI");

                // GetFullFolderName has an issue where it's not possible to retrieve the Junk E-Mail folder info
                eDefaultFolderType = "Junk";
                eDefaultFolder = eNS.GetDefaultFolder(OlDefaultFolders.olFolderJunk);
                _sJunkEMailFullFolderName = "\\\\" + MapiHelper.GetFullFolderName(eDefaultFolder).ToLower();
                Marshal.ReleaseComObject(eDefaultFolder);

                eDefaultFolderType = "Outbox";
                eDefaultFolder = eNS.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
                _sOutboxFullFolderName = "\\\\" + MapiHelper.GetFullFolderName(eDefaultFolder).ToLower();
                Marshal.ReleaseComObject(eDefaultFolder);

                eDefaultFolderType = "Drafts";
                eDefaultFolder = eNS.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                _sDraftsFullFolderName = "\\\\" + MapiHelper.GetFullFolderName(eDefaultFolder).ToLower();
                Marshal.ReleaseComObject(eDefaultFolder);

                eDefaultFolderType = "DeletedItems";
                eDefaultFolder = eNS.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                _sDeletedItemsFullFolderName = "\\\\" + MapiHelper.GetFullFolderName(eDefaultFolder).ToLower();
                Marshal.ReleaseComObject(eDefaultFolder);

                eDefaultFolderType = "SentItems";
                eDefaultFolder = eNS.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                _sSentItemsFullFolderName = "\\\\" + MapiHelper.GetFullFolderName(eDefaultFolder).ToLower();
                Marshal.ReleaseComObject(eDefaultFolder);
                // Nulling the variable after the last release keeps finally from releasing the
                // same folder a second time on the success path.
                eDefaultFolder = null;

                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }
            catch (Exception exFoldersNames)
            {
                // On failure four of the names are set back to empty, so those folder getters try
                // again on their next access.
                logger.Info(exFoldersNames, "PopulateDefaultFolders." + eDefaultFolderType);
                // obviously the folder id stuff is not working here. lets make it empty, then.
                _sJunkEMailFullFolderName = _sOutboxFullFolderName = _sDraftsFullFolderName = _sDeletedItemsFullFolderName = "";
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }
            finally
            {
                if (eNS != null)
                {
                    Marshal.ReleaseComObject(eNS);
                }

                if (eDefaultFolder != null)
                {
                    Marshal.ReleaseComObject(eDefaultFolder);
                }
            }
        }

        /// <summary>
        /// Four-argument form: passes false for bDoNotAllowChangePENonNewMsg and continues through
        /// the longer overloads.
        /// </summary>
        public static void SetSelectedInspInfo(EInspectorAction eInspectorAction, string sActivationGUID,
                                               CE2mItem e2mItem, int iPreCreateMsgId)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            COlState.SetSelectedInspInfo(
                eInspectorAction,
                sActivationGUID,
                e2mItem,
                iPreCreateMsgId,
                false);
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Passes empty To and Cc lists to the full overload.
        /// </summary>
        public static void SetSelectedInspInfo(EInspectorAction eInspectorAction, string sActivationGUID,
                                               CE2mItem e2mItem, int iPreCreateMsgId, Boolean bDoNotAllowChangePENonNewMsg)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            COlState.SetSelectedInspInfo(
                eInspectorAction,
                sActivationGUID,
                e2mItem,
                iPreCreateMsgId,
                bDoNotAllowChangePENonNewMsg,
                "",
                "");
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });

        }

        /// <summary>
        /// Stores the inspector action data for one later reader. It writes through
        /// _oOlStateSingleton without taking _lockInstance, so the singleton must already exist.
        /// </summary>
        public static void SetSelectedInspInfo(EInspectorAction eInspectorAction, string sActivationGUID,
                                               CE2mItem e2mItem, int iPreCreateMsgId, Boolean bDoNotAllowChangePENonNewMsg,
                                               string sPreCreateToList, string sPreCreateCcList)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            logger.Info(string.Format("ColState.SetSelectedInspInfo :: action '{0}', activation '{1}', preCreateId '{2}', e2mItem? '{3}'",
                                            eInspectorAction, sActivationGUID, iPreCreateMsgId, e2mItem != null));
            _oOlStateSingleton._eSelInspAction = eInspectorAction;
            _oOlStateSingleton._sSelInspActGuid = sActivationGUID;
            _oOlStateSingleton._e2mSelItem = e2mItem;
            _oOlStateSingleton._iPreCreateMsgId = iPreCreateMsgId;
            _oOlStateSingleton._bDoNotAllowChangePENonNewMsg = bDoNotAllowChangePENonNewMsg;
            _oOlStateSingleton._sPreCreateToList = sPreCreateToList;
            _oOlStateSingleton._sPreCreateCcList = sPreCreateCcList;

            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Stores iaUnknown, an empty activation GUID, no item and -1. Through the shorter
        /// overloads this also sets the flag to false and the To and Cc lists to empty strings.
        /// </summary>
        public static void ResetSelectedInspInfo()
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            SetSelectedInspInfo(EInspectorAction.iaUnknown, string.Empty, null, -1);
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Reading also consumes the data. After it copies every field it resets them, so a second
        /// call returns iaUnknown, an empty GUID, a null item, -1, false and empty lists until
        /// SetSelectedInspInfo is called again.
        /// </summary>
        public static void GetSelectedInspInfo(out EInspectorAction eInspectorAction, out string sActivationGUID,
                                               out CE2mItem e2mItem, out int iPreCreateMsgId, out Boolean bDoNotAllowChangePENonNewMsg,
                                               out string sPreCreateToList, out string sPreCreateCcList)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            eInspectorAction = _oOlStateSingleton._eSelInspAction;
            sActivationGUID = _oOlStateSingleton._sSelInspActGuid;
            e2mItem = _oOlStateSingleton._e2mSelItem;
            iPreCreateMsgId = _oOlStateSingleton._iPreCreateMsgId;
            bDoNotAllowChangePENonNewMsg = _oOlStateSingleton._bDoNotAllowChangePENonNewMsg;
            sPreCreateToList = _oOlStateSingleton._sPreCreateToList;
            sPreCreateCcList = _oOlStateSingleton._sPreCreateCcList;
            SetSelectedInspInfo(EInspectorAction.iaUnknown, string.Empty, null, -1);
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Overwrites the composing item's HTML body and subject with resource texts chosen by the
        /// error code. 915, 908, 909, 36/37 and 2365 each select their own texts. Any other code
        /// gets the general reply-or-forward texts.
        /// </summary>
        private static void InvalidateComposingMessage(_MailItem e1mItem, int iErrCode)
        {
            logger.Info(string.Format("Invalidating composing e1M. Error code: {0}", iErrCode));

            if (iErrCode == 915)
            {
                e1mItem.HTMLBody = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.CannotReplyOrForwardRecalledMessage];
                e1mItem.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.CannotReplyOrForwardRecalledMessageSubject];
                return;
            }

            if (iErrCode == 908)
            {
                e1mItem.HTMLBody = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ReplyDisabledHTMLBodyMessage];
                e1mItem.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ReplyDisabledSubjectMessage];
                return;
            }

            if (iErrCode == 909)
            {
                e1mItem.HTMLBody = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.ForwardDisabled];
                e1mItem.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ForwardDisabledSubject];
                return;
            }

            if (iErrCode == 37 || iErrCode == 36)
            {
                e1mItem.HTMLBody = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.LockedFYEOProtectedHTMLBodyMessage];
                e1mItem.Subject = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.LockedFYEOProtectedSubject];
                return;
            }

            if (iErrCode == 2365)
            {
                e1mItem.HTMLBody = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.ForwardOrReplyingUnretrievedMessage];
                e1mItem.Subject = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.ReplyOrForwardUnallowedMessage];
                return;
            }

            e1mItem.HTMLBody = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.UnknownErrorWhenFowardOrReplyMessageHTMLBody];
            e1mItem.Subject = SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.ReplyOrForwardUnallowedMessage];
        }

        /// <summary>
        /// Returns true only for a reply, reply-all or forward, as classified by
        /// GetComposeMsgAction, when the explorer's selected mail item has the same conversation
        /// topic and its ConversationIndex is a prefix of the action item's. A reply's index starts
        /// with its parent's index, which makes the prefix test work. originalItem can remain set
        /// even when the method returns false after a topic or index mismatch, so callers must
        /// handle that reference.
        /// </summary>
        public static Boolean FindOriginalMessage(_MailItem actionItem, out _MailItem originalItem)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            originalItem = null;

            if (actionItem == null)
            {
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return false;
            }

            try
            {
                // new message will be processed only if it's R+F or F. 
                var eComposeAction = GetComposeMsgAction(actionItem);

                // if the message is not reply nor forward, it's not possible to retrieve the original message from the selection
                if (eComposeAction != EInspectorAction.iaReplayMail && eComposeAction != EInspectorAction.iaReplyAllMail && eComposeAction != EInspectorAction.iaForwardMail)
                {
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return false;
                }

                // attempt to retrieve the selected item; if nothing is selected or the selected element
                // is not a mail item, refuse to make the original message available for editing
                originalItem = COlUtils.GetSelectedMailItem(adxModule.outlookApp);

                if (originalItem == null)
                {
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return false;
                }

                // now compare the selected item with the current item; if conversationTopic
                // does not match or the conversationIndex is not a sub-index, return false
                if (originalItem.ConversationTopic != actionItem.ConversationTopic ||
                    !actionItem.ConversationIndex.StartsWith(originalItem.ConversationIndex))
                {
                    timedLog.WriteLog(new MethodsPerformanceLogModel
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
                    return false;
                }

                logger.Info($"{nameof(FindOriginalMessage)} (ResolveInspectorInfo) :: Found a R/F original message for editing msg (C+R)");
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return true;
            }
            catch (Exception exFindOriginalMessage)
            {
                logger.Info(exFindOriginalMessage);
                timedLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return false;
            }
        }

        /// <summary>
        /// Joins four parts as "hash#penGuid#email#accountHash". The hash is made from the address
        /// and PEN guid. The joined string is encrypted, pretty-printed, and inserted into the
        /// resource text used as the assisted key block.
        /// </summary>
        private static string GetAssistedActivationSignature(string sPenGuid, string sEmailAddress,
                                                             string sAccountHashID)
        {
            var timedLog = new SecMsg.ClientLib.Utilities.PerformanceLogging();
            var sActKeyPenGuid = CCryptoEngine.GeneratePasswordHash(
                sEmailAddress, sPenGuid);
            var sKey = string.Format("{0}#{1}#{2}#{3}", sActKeyPenGuid, sPenGuid, sEmailAddress, sAccountHashID);
            timedLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return string.Format(
                OL.Properties.Toolbar.COlState_GetAssistedActivationSignature_Email2AssistedKeyText,
                CCryptoEngine.PrettyPrint64(CCryptoEngine.EncryptBase(sKey)));
        }

        /// <summary>
        /// Guesses the compose action from recipient count and subject alone. One recipient with a
        /// subject gives reply. Two or more with a subject give reply-all. None with a subject
        /// gives forward. None without a subject gives a new mail. Recipients but no subject give
        /// unknown. Errors also give unknown, and the Recipients collection is released in finally.
        /// </summary>
        private static EInspectorAction GetComposeMsgAction(_MailItem actionItem)
        {
            Recipients recipients = null;
            try
            {
                recipients = actionItem.Recipients;

                if (recipients == null)
                {
                    return EInspectorAction.iaUnknown;
                }

                if ((recipients.Count == 1) && (!string.IsNullOrEmpty(actionItem.Subject)))
                {
                    return EInspectorAction.iaReplayMail;
                }

                if ((recipients.Count > 1) && (!string.IsNullOrEmpty(actionItem.Subject)))
                {
                    return EInspectorAction.iaReplyAllMail;
                }

                if ((recipients.Count == 0) && (!string.IsNullOrEmpty(actionItem.Subject)))
                {
                    return EInspectorAction.iaForwardMail;
                }

                if (recipients.Count == 0)
                {
                    return EInspectorAction.iaNewMail;
                }

                return EInspectorAction.iaUnknown;
            }
            catch (Exception exGetComposeMsgAction)
            {
                logger.Info(exGetComposeMsgAction);
                return EInspectorAction.iaUnknown;
            }
            finally
            {
                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                }
            }
        }

        #endregion

        #region private members and methods

        /// <summary>
        /// Set only by the olStateInstance getter. Code that reads it directly assumes that getter
        /// has already run.
        /// </summary>
        private static COlState _oOlStateSingleton;

        private string _sStartingSessionInfo = "";
        private Boolean _bNeedShowWelcomeDialog;
        private Boolean _bLoaded;
        private Boolean _bMultipleEmailMenu;
        private Boolean _bNeedReloadMenus;
        private Boolean _needReloadDefPENMenuIcon;
        private Boolean _bUpdateNotificationInProgress;
        private string _sSelectedItemId;
        private string _sInspIdRecordingVideo;
        private Boolean _bOptionalVersionNotified;
        private Boolean _bPaneIsVisible;

        private AddinModule _adxModule;
        private string _sOLVersion;
        /// <summary>
        /// -1 until GetMajorOlVersion parses HostVersion or the majorOlVersion setter stores a
        /// value.
        /// </summary>
        private int _iMajorOlVersion;
        /// <summary>
        /// Empty string is the "not yet read" marker the folder getters test before calling
        /// PopulateDefaultFolders.
        /// </summary>
        private string _sSentItemsFullFolderName;
        private string _sDraftsFullFolderName;
        private string _sOutboxFullFolderName;
        private string _sDeletedItemsFullFolderName;
        private string _sJunkEMailFullFolderName;
        private string _sDraftSaveEntryID;

        // per-session settings (their use should be avoided). recovered when prompted
        private string _sProfileName;
        private OlExchangeConnectionMode _eExMode;
        private Boolean _bIsInteractiveSession;
        private Boolean _bIsUsingOutlookConnector;
        private string _sOlProductCode;

        /// <summary>
        /// Null until Init runs the detection, and read through GetValueOrDefault(false).
        /// </summary>
        private Boolean? _isClickOnceDeployed;
        private Boolean? _isClickTwiceDeployed;


        /// <summary>
        /// Null until Init finds a matching add-in or the olSocialConnector getter creates a
        /// default one.
        /// </summary>
        private OlSocialConnector _olSocialConnector;

        // toolbar version
        private string _sToolbarVersionStr;
        /// <summary>
        /// Filled on first read of toolbarVersion.
        /// </summary>
        private System.Version _toolbarVersion;

        // accounts
        private Boolean _bSecManConnected = true;
        private Boolean _bSecManDisabled;
        private string _sDefaultEmailAddress;
        private string _sDefaultAccountName;
        /// <summary>
        /// Keyed by lowercased account name. Reloads clear the old dictionary and then replace the
        /// reference, and GetOlAccountForMailItem may add entries for names seen on mail items.
        /// </summary>
        private Dictionary<string, COlAccount> _accounts;

        // network
        private Boolean _bIsInternetAvailable;

        // new message hazard saved
        private EInspectorAction _eSelInspAction;
        private string _sSelInspActGuid = String.Empty;
        private CE2mItem _e2mSelItem;
        /// <summary>
        /// -1 is the value ResetSelectedInspInfo and GetSelectedInspInfo store when the data is
        /// cleared.
        /// </summary>
        private int _iPreCreateMsgId = -1;
        private string _sPreCreateToList = "";
        private string _sPreCreateCcList = "";
        private Boolean _bDoNotAllowChangePENonNewMsg;

        /// <summary>
        /// Guards almost every property of the singleton. Methods called with it held can take it
        /// again on the same thread, as the reloads do.
        /// </summary>
        private static object _lockInstance = new object();
        /// <summary>
        /// Separate lock used only by the security-warning helpers.
        /// </summary>
        private static object _secManLock = new object();
        private static object _selectedItemCheckLock = new object();

        /// <summary>
        /// Holds the selected mail item through an RcwHolder created by RcwHolderFactory. The
        /// SelectedItem setter and getter and e1mAlreadySelected read and write it.
        /// </summary>
        private readonly RcwHolder<_MailItem> _e1mSelectedItem = RcwHolderFactory.Create<_MailItem>(nameof(_e1mSelectedItem), @"E:\TFS-Build-09-Agent02-FastBuild\_work\12\s\ClientApps\OutlookAddin\OutlookToolbar\COlState.cs", 318); // the stored object is used to check if the selected e1M is the same, plus it can be resurrected to call some methods (huge sessions)
        private _MailItem _e1mRightClickSelectedItem; // this tempolary guy gets the selected item of the right click item. don't use for any other thing!
        private _MailItem _e1mUploadAttachSelectedItem; // this tempolary guy gets the selected item of the right click upload attachments item. don't use for any other thing!
        private Boolean _bUploadAttachsInProgress;
        #endregion

        /// <summary>
        /// One NLog logger for the class. Most diagnostics here, warnings included, go out at Info
        /// level.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
