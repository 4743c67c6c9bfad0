/*
 * Declares the state of an Add-in Express Outlook add-in module, which is registered for COM under
 * a fixed Guid and ProgId; changing either changes the COM identity that Office uses to load it.
 * The fields fall into groups: command-bar toolbars and menus, ribbon tabs, groups, menus and
 * buttons, a backstage view, pane items run by one forms manager, UI-thread timers, image lists,
 * storage and utility service interfaces, and public flags that record timing measurements. The
 * readonly service fields can be assigned only in a constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using AddinExpress.ToolbarControls;
using Microsoft.Office.Interop.Outlook;
using NLog;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.Storage;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Outlook add-in host (AddinModule).
    /// </summary>
    [Guid("DD67443C-6E9D-439D-8EC0-3251F678ADA1"), ProgId("OutlookToolbar.AddinModule")]
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Pixel sizes for the toolbar icons; the 32 pixel value corresponds to
        /// PortalBrandingSize.Icon32 and the 16 pixel value to Icon16 below, so changing one of a
        /// pair without the other leaves the sizes out of step.
        /// </summary>
        private const int bigIconSize = 32;
        private const int smallIconSize = 16;
        private const PortalBrandingSize SmallPortalIconSize = PortalBrandingSize.Icon16;
        private const PortalBrandingSize LargePortalIconSize = PortalBrandingSize.Icon32;

        /// <summary>
        /// Add-in Express forms manager; each ADXOlFormsCollectionItem field below describes one
        /// place where a custom form is embedded in an Outlook window, and that manager controls
        /// all of them.
        /// </summary>
        private ADXOlFormsManager adxolfrmPanes;

        private ADXOlFormsCollectionItem paneInspectorDS;
        private ADXOutlookAppEvents adxolEvents;

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread that owns it, so its handler can
        /// touch Outlook and UI objects without marshalling; the same holds for the other three
        /// timers in this class.
        /// </summary>
        private System.Windows.Forms.Timer tmrInitialize;

        private ADXOlExplorerCommandBar ecbMainBar;
        /// <summary>
        /// Adapter from AddinExpress.ToolbarControls, the namespace used for hosting Windows Forms
        /// controls on Outlook command bars such as adxCommandBarAdvancedControl2.
        /// </summary>
        private ADXOutlookControlAdapter cadControlsAdapter;

        private ADXOlExplorerCommandBar ecbStandard;
        private ADXCommandBarButton scExplorerReply;
        private ADXCommandBarButton scExplorerReplyAll;
        private ADXCommandBarButton scExplorerForward;
        /// <summary>
        /// ADXBuiltInControl binds to an existing Office control rather than adding a new one, so
        /// these four fields relate to Outlook's own New, Reply, Reply All and Forward commands,
        /// not to the add-in buttons above.
        /// </summary>
        private ADXBuiltInControl bicExplorerNew;
        private ADXBuiltInControl bicExplorerReply;
        private ADXBuiltInControl bicExplorerReplyAll;
        private ADXBuiltInControl bicExplorerForward;

        internal ADXOlFormsCollectionItem paneExplorerDS;
        private System.Windows.Forms.Timer tmrSelection;

        /// <summary>
        /// Public members of a COM-visible class are exported in its COM type information; this
        /// attribute keeps the PictureBox out of that interface while leaving it public to .NET
        /// code.
        /// </summary>
        [ComVisible(false)]
        public PictureBox picDefaultPenIcon;
        private ImageList imlToolbarIcons;

        private ADXCommandBarAdvancedControl adxCommandBarAdvancedControl2;

        /// <summary>
        /// Command-bar main menu and popup items; these belong to the CommandBar model, separate
        /// from the ADXRibbon fields further down, so a command added here does not appear on the
        /// ribbon.
        /// </summary>
        private ADXOlExplorerMainMenu expMainMenu;
        private ADXCommandBarPopup cbpGalvadex;

        private ADXCommandBarButton ecbmiHelpItem1;
        private ADXCommandBarButton ecbmiToggleToolbar;
        private ADXCommandBarButton ecbmiCheckForUpdates;
        private ADXCommandBarButton ecbmiReportBug;
        private ADXCommandBarButton ecbmiPreferences;
        private ADXCommandBarButton ecbmiHelpItem2;
        private ADXCommandBarButton ecbmiAbout;
        private ADXCommandBarButton ecbmiPolicies;
        private ADXCommandBarButton ecbmiInviteFriends;

        /// <summary>
        /// Two further built-in control bindings, for the forward-items and forward-as-attachment
        /// commands.
        /// </summary>
        private ADXBuiltInControl bicExplorerForwardItems;
        private ADXBuiltInControl bicExplorerForwardAsAttach;

        private ADXCommandBarButton ecbmiAccounts;
        private ADXCommandBarButton ecbmiRepOnline;

        private System.Windows.Forms.Timer tmrNewAdminMsg;
        private System.Windows.Forms.Timer tmrLockE1mActions;

        private ImageList imgRibbonIcons;

        /// <summary>
        /// Backstage view with a single tab, group and label, shown under Outlook's File tab.
        /// </summary>
        private ADXBackstageView adxbGalvadex;
        private ADXBackstageTab adxBackstageTab1;
        private ADXBackstageGroup adxBackstageGroup1;
        private ADXBackstageLabelControl adxBackstageLabelControl1;

        private ImageList imlPenIcons;

        private ADXRibbonTab rtabExtTabMail;
        private ADXRibbonGroup rgNewEmail2Group;

        private ADXRibbonTab rtabEmail2ExplorerTab;
        private ADXRibbonGroup adxRibbonGroup2;
        private ADXRibbonGroup adxRibbonGroup4;

        private ADXRibbonMenu rmnWebClient;
        private ADXRibbonMenu rmnMfa;

        private ADXRibbonButton adxrbInvite;
        private ADXRibbonButton adxrbEmail2Accounts;
        private ADXRibbonButton adxrbHelpItem1;
        private ADXRibbonSeparator adxRibbonSeparator1;
        private ADXRibbonButton adxrbCheckForUpdates;
        private ADXRibbonButton adxrbPreferences;
        private ADXRibbonButton adxrbMfa;

        private ADXRibbonMenu rmnHelp;
        private ADXRibbonButton adxrbLiveChat;
        private ADXRibbonButton adxrbAbout;
        private ADXRibbonButton adxrbReportError;
        private ImageList imlDefaultPenIcons;
        private ADXRibbonMenuSeparator adxRibbonMenuSeparator2;
        private ADXRibbonMenuSeparator adxRibbonMenuSeparator1;
        private ADXRibbonButton adxrbPolicies;

        /// <summary>
        /// Ten numbered action buttons, Act1 to Act10, declared as separate fields, with the
        /// adxrmWebClientEmail1 menu placed among them.
        /// </summary>
        private ADXRibbonButton adxrbWebClientAct1;
        private ADXRibbonButton adxrbWebClientAct2;
        private ADXRibbonButton adxrbWebClientAct3;
        private ADXRibbonMenu adxrmWebClientEmail1;
        private ADXRibbonButton adxrbWebClientAct4;
        private ADXRibbonButton adxrbWebClientAct5;
        private ADXRibbonButton adxrbWebClientAct6;
        private ADXRibbonButton adxrbWebClientAct7;
        private ADXRibbonButton adxrbWebClientAct8;
        private ADXRibbonButton adxrbWebClientAct9;
        private ADXRibbonButton adxrbWebClientAct10;
        private ADXRibbonButton adxrbTest_MAPISMTPConversion;

        private ADXRibbonMenu rmnTests;

        private ADXRibbonButton adxrbHelpItem3;
        private ADXRibbonButton adxrbHelpItem4;
        private ADXRibbonButton adxrbHelpItem5;

        private ADXCommandBarButton ecbmiHelpItem3;
        private ADXCommandBarButton ecbmiHelpItem4;
        private ADXCommandBarButton ecbmiHelpItem5;

        private ADXRibbonTab rtabInspectorMessage;
        private ADXRibbonButton adxrbNewExplorerHomeTab;
        private ADXRibbonButton adxrbProcessQueueAsync;
        private ADXRibbonMenu rmnAdvancedMenu;

        private ADXOlFormsCollectionItem paneReadingExplorerPanel;

        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton adxrbShareSecureFile;
        private ADXRibbonButton adxrbSendDocForApproval;
        private ADXRibbonTab rtabInsert;
        private ADXRibbonGroup adxRibbonGroup3;
        private ADXRibbonButton adxrbShareSecureFile2;
        private ADXRibbonButton adxrbSendDocForApprovalInsertTab;
        private ADXRibbonButton adxrbShareFileExplorer;
        private ADXRibbonButton adxrbSendDocsForApprovalExplorer;

        private ADXRibbonSeparator adxRibbonSeparator3;
        private ADXRibbonSeparator adxRibbonSeparator2;
        private ADXRibbonSeparator adxRibbonSeparator4;

        private ADXRibbonButton adxrbShareFileExplorer2;
        private ADXRibbonButton adxrbSendDocsForApprovalExplorer2;
        private ADXRibbonTab tabExplorerCompose;
        private ADXRibbonGroup adxRibbonGroup5;
        private ADXRibbonButton adxrbShareFileExplorer3;
        private ADXRibbonButton adxrbSendDocsForApprovalExplorer3;
        private ADXRibbonGroup adxRibbonGroup6;

        /// <summary>
        /// Additional pane placements run by the same forms manager; each item is configured
        /// independently of paneExplorerDS and paneInspectorDS.
        /// </summary>
        private ADXOlFormsCollectionItem adxOlFormsCollectionItem1;
        private ADXOlFormsCollectionItem adxOlFormsCollectionItemBottomReadingPane;

        private ADXRibbonButton adxrbDebugOptions;
        private ADXRibbonButton adxrbClearData;
        private ADXRibbonButton adxrbNewPelleMexTab;

        /// <summary>
        /// Public mutable flags and times, readable and writable by any code that holds the module;
        /// the time values are kept as strings, not as numbers.
        /// </summary>
        public bool LoadMeasurementLogged;
        public bool FolderSwitchingMeasurementLogged;
        public string FolderSwitchingMeasurementCurrentLoggedTime;

        public bool AuthUiMeasurementLogged;
        public string AuthUIMeasurementCurrentLoggedTime;

        public MAPIFolder ExplorerCurrentFolder;

        /// <summary>
        /// Ten numbered activation buttons, MfaActivation1 to MfaActivation10, each declared as its
        /// own ribbon field.
        /// </summary>
        private ADXRibbonButton MfaActivation1;
        private ADXRibbonButton MfaActivation2;
        private ADXRibbonButton MfaActivation3;
        private ADXRibbonButton MfaActivation4;
        private ADXRibbonButton MfaActivation5;
        private ADXRibbonButton MfaActivation6;
        private ADXRibbonButton MfaActivation7;
        private ADXRibbonButton MfaActivation8;
        private ADXRibbonButton MfaActivation9;
        private ADXRibbonButton MfaActivation10;
        private ADXRibbonButton adxrbShareFolderExplorer;
        private ADXRibbonButton adxrbShareFolderExplorerHomeTab;
        private ADXRibbonButton adxrbShareFolderInspectorMessageTab;
        private ADXRibbonButton adxrbShareFolderInspectorInsertTab;
        private ADXRibbonButton adxrbShareFolderExplorerMessageTab;

        private IContainer components;
        /// <summary>
        /// These readonly interfaces can be assigned only in a constructor or initializer, so every
        /// method of the module shares the same instances for the module's lifetime.
        /// </summary>
        private readonly IAppDataManager appDataManager;
        private readonly IFolderUtils folderUtils;
        private readonly IFileProvider fileProvider;
        private readonly IFolderProvider folderProvider;
        private string _sADXVersion;
        private bool _bAutomationSessionNeedsConfiguration;
        /// <summary>
        /// A single static NLog logger named after this class, shared by every instance.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private bool welcomeShown;
        /// <summary>
        /// Window-message numbers from WM_USER (1024) upward are free for private use; 2027 is 1024
        /// + 1003 and 2028 is one above it. Because they are public constants, their values are
        /// compiled into any referencing assembly, so a change needs those assemblies rebuilt.
        /// </summary>
        private const int WM_USER = 1024;
        public const int WM_CREATENEWE1MESSAGETOADMIN = 2027;
        public const int WM_INVOKEINMAINTHREAD = 2028;
        /// <summary>
        /// The folder path is looked up on the first read of Value and cached after that; the
        /// default Lazy mode runs the lookup only once even if several threads ask together.
        /// </summary>
        private static Lazy<string> _appDataPath = new Lazy<string>(() => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        private static Lazy<string> _localAppDataPath = new Lazy<string>(() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        private const string TOOLBAR_VISIBLE = "1pS0S_98";
        private SubclassHwnd wndProcOverride;
        private SyncObject _syncObject;
        private adxOlItemEvents _itemEvents;
    }
}
