/*
 * Backs the secure-messaging pane of one mail message in both compose and read modes, keeping its
 * state, options, participants, attachments, e-signature documents and folders as notifying
 * properties. The constructor wires collection handlers, the option toggle commands with their
 * mutual exclusions, and reactions that derive editing, retrieval and option flags from State and
 * PenInfo. Many visibility properties combine the pen and default-account service settings,
 * registry hide switches and the message's own option flags. Static members hold account bindings,
 * a basic-to-secure conversion callback, a hidden placeholder and a weak registry of live
 * instances read through All. ReadyToSend gates sending: LockSend handles block it, and secure
 * messages also depend on a pre-create task.
 */
using Newtonsoft.Json;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using torvelia.Client.ToolbarUi.Commands;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using static torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules.ReadingMessageAttachments;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static torvelia.Client.ToolbarUi.Commands.ToggleMailOptionCommand;

namespace torvelia.Client.ToolbarUi
{
    public class SecureMessageViewModel : ViewModelBase, IDisposable
    {
        #region PRIVATE: Static properties

        /// <summary>
        /// Process-wide tallies shared by every instance and changed only through Interlocked,
        /// since any instance on any thread may touch them. SetItem bumps the first and Dispose
        /// bumps the second when it releases a held item.
        /// </summary>
        static long setItemCount = 0, disposeItemCount = 0;

        /// <summary>
        /// Shared by every instance. The handlers attached by SetBasic call it with the view model
        /// whenever items are added to Attachments or ESignatureDocuments of a basic message, and
        /// they ignore its bool result. It is invoked without a null check, so it has to be
        /// assigned before such an add.
        /// </summary>
        public static Func<SecureMessageViewModel, bool> MakeSecureAction;

        #endregion PRIVATE: Static properties

        #region PRIVATE: Non-public Fields

        /// <summary>
        /// Length of time an unlock from UnlockFyeo still counts: IsFyeoUnlocked compares the time
        /// elapsed since FyeoUnlockedAt against these two minutes.
        /// </summary>
        static readonly TimeSpan fyeoUnlockTimeOut = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Shared placeholder in the Hidden state with basic, non-secure pen information. It is
        /// built during static initialization, so its constructor runs before the later static
        /// fields below receive their values; the static constructor then calls SetReadOnly on it.
        /// </summary>
        public static readonly SecureMessageViewModel HiddenModel = new SecureMessageViewModel { State = PelleMexState.Hidden, PenInfo = PenInformation.BasicNonSecure };

        #endregion PRIVATE: Non-public Fields

        #region PRIVATE: Non-public Properties

        /// <summary>
        /// Object handed in through SetItem and released in Dispose. It is kept out of JSON, and
        /// GetItem reads it back as a copyable view.
        /// </summary>
        [JsonIgnore]
        protected IDisposable Item { get; set; }

        /// <summary>
        /// Keys are compared without regard to case, so two headers that differ only in case share
        /// one entry. Assigning XHeaders replaces the whole dictionary, and its key comparison goes
        /// with it.
        /// </summary>
        private Dictionary<string, string> xheaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, string> XHeaders { get { return xheaders; } set { xheaders = value; } }

        public bool EsigRecipientsHandled { get; set; }

        /// <summary>
        /// Stays false until SetBasic has attached its basic-to-secure handlers. It is then true,
        /// so a repeat call to SetBasic does not attach them again. Setting AllowSwitchToBasic to
        /// true puts it back to false.
        /// </summary>
        private bool? autoBasicToSecureEnabled = false;

        /// <summary>The last Id given to an item added to Attachments, ESignatureDocuments or Folders.</summary>
        private int lastItemId;

        [JsonIgnore] public SecMsg.ClientLib.SecureMessagingClient Client { get; set; }
        /// <summary>
        /// Returns null when no item is set, or when the stored item does not implement
        /// ICopyObjects of T.
        /// </summary>
        public Utilities.ICopyObjects<T> GetItem<T>()
        {
            return Item as Utilities.ICopyObjects<T>;
        }

        /// <summary>
        /// The constraint requires the item to be both disposable and copyable. U appears only in
        /// the constraint, so callers must name both type arguments. Each call replaces Item and
        /// adds one to the shared set counter.
        /// </summary>
        public void SetItem<T, U>(T item)
            where T : IDisposable, Utilities.ICopyObjects<U>
        {
            Item = item;
            Interlocked.Increment(ref setItemCount);
        }

        /// <summary>
        /// Static, so every view model sees the same account list. GetDefaultSecureAccount and
        /// GetProductName take the first binding marked IsDefault, and a null list yields no
        /// default.
        /// </summary>
        public static IEnumerable<IAccountBinding> SecureAccountBindings { get; set; }

        public object ComposeAction { get; set; }

        [JsonIgnore]
        public bool ShowDebug => false;

        #endregion PRIVATE: Non-public Properties

        #region PUBLIC: Constructors

        /// <summary>
        /// Creates every collection before any handler or command that uses it. It then wires the
        /// collection handlers, the option toggle commands and the property reactions, and finally
        /// records the instance in the weak registry that All reads.
        /// </summary>
        public SecureMessageViewModel()
        {
            Extensions = new Dictionary<string, string>();
            this.Participants = new ObservableCollection<PelleMexParticipant>();
            this.UserActivations = new ObservableCollection<PenInformation>();
            this.SecureUserActivations = new ObservableCollection<PenInformation>();
            this.PendingTasks = new ConcurrentBag<Task>();

            // Keeps ShowUserActivations in step with whether any activation exists. It then looks
            // only at added items: each default item becomes DefaultPortalInfo, with the last such
            // item in a batch winning, and each non-basic item is also copied into
            // SecureUserActivations. Removed items are not examined.
            UserActivations.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
             {
                 if (UserActivations.Count > 0 && ShowUserActivations == false)
                     ShowUserActivations = true;
                 else if (UserActivations.Count == 0 && ShowUserActivations == true)
                     ShowUserActivations = false;

                 if (args.NewItems != null)
                 {
                     foreach (var nItem in args.NewItems)
                     {
                         if (((PenInformation)nItem).IsDefault)
                         {
                             DefaultPortalInfo = ((PenInformation)nItem);
                         }
                         if (!((PenInformation)nItem).IsBasic)
                         {
                             SecureUserActivations.Add((PenInformation)nItem);
                         }

                     }
                 }
             };
            this.Details = new MessageDetails();
            this.Options = new MailOptions(false);
            this.State = PelleMexState.Hidden;
            this.Attachments = new ObservableCollection<MailAttachment>();
            this.ESignatureDocuments = new ObservableCollection<ESignatureAttachmentViewModel>();
            this.Folders = new ObservableCollection<FolderAttachmentViewModel>();

            // HasAttachments is recomputed from the count on every change, removals included. Ids
            // are stamped before AttachmentsChanged is raised, so its subscribers already see
            // them.
            this.Attachments.CollectionChanged += (s, e) =>
             {
                 this.HasAttachments = this.Attachments.Count > 0;
                 // Each added item gets an Id of its own: the pane's item menus find their item by it.
                 foreach (var item in e.NewItems?.OfType<MailAttachment>() ?? new MailAttachment[0]) item.Id = ++lastItemId;
                 AttachmentsChanged.RaiseEvent(this, e);
             };

            // Same pattern for e-signature documents: HasEsigDocuments follows the count, and
            // EsigDocumentsChanged is forwarded with the original event arguments.
            this.ESignatureDocuments.CollectionChanged += (s, e) =>
            {
                this.HasEsigDocuments = this.ESignatureDocuments.Count > 0;
                foreach (var item in e.NewItems?.OfType<MailAttachment>() ?? new MailAttachment[0]) item.Id = ++lastItemId;
                EsigDocumentsChanged.RaiseEvent(this, e);
            };

            // Same pattern for folders, feeding HasFolders and FoldersChanged.
            this.Folders.CollectionChanged += (s, e) =>
            {
                this.HasFolders = this.Folders.Count > 0;
                foreach (var item in e.NewItems?.OfType<MailAttachment>() ?? new MailAttachment[0]) item.Id = ++lastItemId;
                FoldersChanged.RaiseEvent(this, e);
            };

            this.TrackingInfo = new TrackingInformation();

            this.SwitchSecureCommand = new SwitchToSecureCommand(this);

            // The forward command works on the inverse of AllowForward: its value is true when
            // forwarding is blocked, and setting v stores AllowForward = !v. After any toggle FYEO
            // is switched off, so changing the forward choice by hand always leaves FYEO disabled.
            ToggleMailOptionCommand toggleForwardCommand = new ToggleMailOptionCommand(
                () => !Options.AllowForward,
                v => Options.AllowForward = !v,
                this, ToggleMailOptionFeatureType.Forward);
            toggleForwardCommand.AfterToggle += (object sender, AfterToggleEventArgs args) =>
            {
                if (Options.IsFYEO)
                    Options.IsFYEO = false;
            };
            this.ToggleAllowForwardCommand = toggleForwardCommand;

            // Uses the same inversion as the forward command: the toggle's value means replies are
            // blocked.
            this.ToggleAllowReplyCommand = new ToggleMailOptionCommand(
                () => !Options.AllowReply,
                v => Options.AllowReply = !v,
                this, ToggleMailOptionFeatureType.Reply);

            // FYEO and Confidential exclude each other: turning FYEO on clears Confidential. The
            // after-toggle step sets AllowForward to the opposite of IsFYEO, so switching FYEO off
            // allows forwarding again.
            ToggleMailOptionCommand fyeoCommand = new ToggleMailOptionCommand(
                getValue: () => Options.IsFYEO,
                setValue: (v) =>
                {
                    Options.IsFYEO = v;
                    if (v)
                        Options.IsConfidential = false;
                },
                vm: this, featureType: ToggleMailOptionFeatureType.Fyeo);
            fyeoCommand.AfterToggle += (object sender, AfterToggleEventArgs args) =>
            {
                Options.AllowForward = !Options.IsFYEO; // turn off option for forwarding if FYEO feature is enabled
            };
            ToggleFyeoCommand = fyeoCommand;

            // Mirror of the FYEO rule: turning Confidential on clears IsFYEO. Turning it off
            // leaves FYEO as it was.
            this.ToggleConfidentialCommand = new ToggleMailOptionCommand(
                () => Options.IsConfidential,
                v =>
                {
                    Options.IsConfidential = v;
                    if (v)
                        Options.IsFYEO = false;
                },
                this, ToggleMailOptionFeatureType.Confidential);

            // Tracking and shared tracking are kept consistent from both sides. Switching tracking
            // off also clears ShareTracking, and the next command switches tracking on whenever
            // sharing is enabled. For example, enabling sharing while tracking is off ends with
            // both true.
            ToggleEnableTrackingCommand = new ToggleMailOptionCommand(
                () => Options.AllowTracking,
                (v) =>
                {
                    Options.AllowTracking = v;

                    if (!v)
                        Options.ShareTracking = false;
                },
                this, ToggleMailOptionFeatureType.Tracking);

            ToggleShareTrackingCommand = new ToggleMailOptionCommand(
                () => Options.ShareTracking,
                v =>
                {
                    Options.ShareTracking = v;

                    if (v && !Options.AllowTracking)
                        Options.AllowTracking = true;
                },
                this, ToggleMailOptionFeatureType.ShareTracking);

            // Plain toggle of IsExpirySet. The reaction registered further down turns each change
            // of it into a change notice for IsMessageExpiryVisible.
            ToggleMessageExpiryCommand = new ToggleMailOptionCommand(() => Options.IsExpirySet,
                v =>  Options.IsExpirySet = v,
                 this,
                ToggleMailOptionFeatureType.MessageExpiry);

            OpenExpiryFormCommand = new OpenExpiryFormCommand(this);

            // Once the message is retrieved it is no longer offered as retrievable. The reverse
            // change does not restore IsRetrievable in this action.
            this.React(() => this.IsRetrieved, () =>
            {
                if (this.IsRetrieved)
                    this.IsRetrievable = false;
            });

            // A FYEO requirement blocks retrieval. When the requirement is lifted, retrievability
            // falls back to whether the message has already been retrieved.
            this.React(() => this.IsFYEORequired, () =>
            {
                if (this.IsFYEORequired)
                    this.IsRetrievable = false;
                else
                    this.IsRetrievable = !this.IsRetrieved;
            });

            // Derives option state from the pen information. Users may change options when the pen
            // is basic, or when a user level is present and does not contain "guest" in any letter
            // case; a secure pen with no user level gives false. The e-signature and folder flags
            // treat only an explicit false setting as off. The expanded flags stay expanded only
            // where the setting is explicitly true, so a missing setting collapses them.
            this.React(() => this.PenInfo, () =>
            {
                CanUserModifyOptions = PenInfo != null && (PenInfo.IsBasic || (PenInfo.UserLevel != null && PenInfo.UserLevel.ToLower().Contains("guest") == false));
                this.EsigDocumentsGreyed = this.PenInfo.Binding?.ServiceSettings?.ESignatureCompose.Enabled == false;
                this.FoldersHidden = this.PenInfo.Binding?.ServiceSettings?.SecureLargeFiles.Enabled == false || this.PenInfo.Binding?.ServiceSettings?.EnableAttachFolder.Enabled == false;
                this.IsEsignatureDocsExpanded = this.IsEsignatureDocsExpanded && this.PenInfo.Binding?.ServiceSettings?.ESignatureCompose.Enabled == true;
                this.IsFoldersExpanded = this.IsFoldersExpanded && this.PenInfo.Binding?.ServiceSettings?.SecureLargeFiles.Enabled == true && this.PenInfo.Binding?.ServiceSettings?.EnableAttachFolder.Enabled == true;

                // Refreshes the tracking and expiry displays from the new account settings. Each
                // call receives null when the setting chain is missing.
                SetMessageTrackingValues(
                    messageTrackingEnabled: PenInfo.Binding?.ServiceSettings?.MessageTracking?.Enabled,
                    canUserModifyOptions: CanUserModifyOptions
                    );

                SetMessageExpiryInfoDisplayedValue(
                     canUserSetExpiry: PenInfo.Binding?.ServiceSettings?.MessageExpiry?.Enabled);
            });

            // Hidden and ErrorMaximized leave both IsEditing and IsReading false.
            this.React(() => this.State, () =>
            {
                this.IsEditing = this.State == PelleMexState.EditingMaximized || this.State == PelleMexState.EditingMinimized;
                this.IsReading = this.State == PelleMexState.ReadingMaximized || this.State == PelleMexState.ReadingMinimized;
            });

            this.React(() => this.Options.IsExpirySet, () => RaisePropertyChangedEvent(() => IsMessageExpiryVisible));

            // The header text is the count followed by the localized participants label; three
            // participants give "3" and then that label. It is rebuilt on every change, Clear
            // included.
            this.Participants.CollectionChanged += (s, e) =>
            {
                string txt = $"{Participants.Count} {SecMsgResources.Instance.GetString("Pellemex.PARTICIPANTS")}";

                // BEWARE! this makes this solution NOT not thread safe as you MUST call this from the UI-Thread only!
                CountHeader = txt;
            };

            // Registers only a weak reference, so this list does not keep the view model alive.
            // All drops the entry once the object has been collected.
            all.Add(new WeakReference(this));
        }
        /// <summary>
        /// Switches the message to basic, non-secure handling with tracking off. The first call,
        /// and the first call after AllowSwitchToBasic is set true, also attach handlers that call
        /// MakeSecureAction whenever items are added to Attachments or ESignatureDocuments. Adding
        /// a file to a basic message therefore requests secure conversion.
        /// </summary>
        public void SetBasic()
        {
            if (autoBasicToSecureEnabled == false)
            {
                Attachments.CollectionChanged += (NotifyCollectionChangedEventHandler)((s, e) =>
                  {
                      if ((e.NewItems != null && e.NewItems.Count > 0))
                          MakeSecureAction(this);
                  });

                ESignatureDocuments.CollectionChanged += (NotifyCollectionChangedEventHandler)((s, e) =>
                {
                    if ((e.NewItems != null && e.NewItems.Count > 0))
                        MakeSecureAction(this);
                });

                autoBasicToSecureEnabled = true;
            }

            // Assigning basic pen information through the PenInfo setter also clears IsSecure if
            // it was set. The tracking options are cleared only after that assignment, so both end
            // off whatever the PenInfo handling set.
            PenInfo = PenInformation.BasicNonSecure;
            Options.AllowTracking = false;
            Options.ShareTracking = false;
        }

        public void SetHidden() => this.State = PelleMexState.Hidden;

        /// <summary>
        /// Makes sure compose details exist before any state change. true selects maximized and
        /// false selects minimized. null only prepares the details and leaves State untouched.
        /// </summary>
        public void SetEditing(bool? maximized = true)
        {
            // Ensure new messages details is not null
            if (NewMessageDetails is null)
                NewMessageDetails = new NewMessageDetailsViewModel();

            if (maximized != null)
            {
                if (maximized == true)
                    this.State = PelleMexState.EditingMaximized;
                else
                    this.State = PelleMexState.EditingMinimized;
            }
        }
        public void SetReading() => this.State = PelleMexState.ReadingMaximized;

        public void SetError() => this.State = PelleMexState.ErrorMaximized;
        /// <summary>
        /// Only the maximized editing and reading states change. Hidden, ErrorMaximized and states
        /// that are already minimized are left alone.
        /// </summary>
        public void Minimize()
        {
            if (this.State == PelleMexState.EditingMaximized)
                this.State = PelleMexState.EditingMinimized;
            else if (this.State == PelleMexState.ReadingMaximized)
                this.State = PelleMexState.ReadingMinimized;
        }

        /// <summary>
        /// Only the minimized editing and reading states change; every other state stays as it is.
        /// </summary>
        public void Maximize()
        {
            if (this.State == PelleMexState.EditingMinimized)
                this.State = PelleMexState.EditingMaximized;
            else if (this.State == PelleMexState.ReadingMinimized)
                this.State = PelleMexState.ReadingMaximized;
        }
        #endregion PUBLIC: Constructors

        #region PRIVATE: Static Properties

        /// <summary>
        /// Holds the weak registry behind All. Static initializers run in textual order, and the
        /// construction of HiddenModel above reaches the all getter first. This initializer
        /// therefore runs afterwards and resets the list that construction created, so
        /// HiddenModel's entry is not kept.
        /// </summary>
        private static List<WeakReference> _all = null;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs after every static field initializer, so HiddenModel is already built here.
        /// SetReadOnly is applied to that shared instance.
        /// </summary>
        static SecureMessageViewModel()
        {
            if (HiddenModel != null)
                HiddenModel.SetReadOnly();
        }

        /// <summary>
        /// Creates the list on first use instead of in a field initializer, because instance
        /// constructors can reach it while static initialization is still under way.
        /// </summary>
        private static List<WeakReference> all
        {
            get
            {
                if (_all == null)
                {
                    _all = new List<WeakReference>();
                }
                return _all;
            }
        }

        #endregion PRIVATE: Static Properties

        #region PUBLIC: Properties

        /// <summary>
        /// Walks the registry from the end, so RemoveAt on a collected entry does not shift entries
        /// still to be visited. It yields the newest registrations first and prunes only as far as
        /// the caller enumerates. For entries [A, dead, B], B is yielded, the dead entry is
        /// removed, then A is yielded.
        /// </summary>
        public static IEnumerable<SecureMessageViewModel> All
        {
            get
            {
                for (int i = all.Count - 1; i >= 0; i--)
                {
                    SecureMessageViewModel x = all[i].Target as SecureMessageViewModel;
                    if (x == null)
                    {
                        all.RemoveAt(i);
                    }
                    else
                    {
                        yield return x;
                    }
                }
            }
        }

        public PelleMexState State
        {
            get { return Get(() => State, PelleMexState.Hidden); }
            set { Set(value, () => State); }
        }

        public bool IsDlp
        {
            get => Get(() => IsDlp, false);
            set => Set(value, () => IsDlp);
        }

        public string NotificationBody { get; set; }

        public bool? IsNotificationHtml { get; set; }

        public SecureMessageModuleState HeaderState
        {
            get => Get(() => HeaderState, SecureMessageModuleState.Active);
            set => Set(value, () => HeaderState);
        }

        public string HeaderTitle
        {
            get => Get<string>(() => HeaderTitle, null);
            set => Set(value, () => HeaderTitle);
        }

        public bool EsigDocumentsGreyed
        {
            get => Get(() => EsigDocumentsGreyed, false);
            set => Set(value, () => EsigDocumentsGreyed);
        }

        public bool FoldersHidden
        {
            get => Get(() => FoldersHidden, false);
            set => Set(value, () => FoldersHidden);
        }

        /// <summary>
        /// A message that already holds e-signature documents always shows the section. Otherwise
        /// the section is hidden only when the registry switch is true and the feature is greyed or
        /// the message is not secure. A missing registry value counts as false, so by default the
        /// section stays shown.
        /// </summary>
        public bool EsigDocumentsHidden
        {
            get => Get(() =>
            {
                if (ESignatureDocuments.Any())
                    return false;

                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage ?? false;
                return strict == true && (EsigDocumentsGreyed || IsSecure == false);

            }, () => EsigDocumentsGreyed, () => IsSecure);

        }

        /// <summary>
        /// Disabled when the registry switch is not true and either the account's e-signature
        /// compose setting is not explicitly true or the message is not secure. With the switch
        /// true the result is always false. For instance, switch unset, secure message and compose
        /// enabled give false.
        /// </summary>
        public bool IsAddNewEsignDocumentsButtonDisabled
        {
            get => Get(() =>
            {
                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage ?? false;
                return strict != true &&
                 (this.Binding?.ServiceSettings?.ESignatureCompose.Enabled != true || IsSecure == false);
            }, () => EsigDocumentsGreyed, () => IsSecure);
        }


        /// <summary>
        /// Same condition as IsAddNewEsignDocumentsButtonDisabled, with IsSecure as its only listed
        /// dependency.
        /// </summary>
        public bool IsAddNewEsignDocumentsButtonHidden
        {
            get => Get(() =>
            {
                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage ?? false;

                return strict != true &&
                (this.Binding?.ServiceSettings?.ESignatureCompose.Enabled != true || IsSecure == false);

            }, () => IsSecure);
        }

        /// <summary>
        /// True when the registry switch is not true and either large files and folder attachment
        /// are not both explicitly enabled or the message is not secure. With the switch set to
        /// true the result is false whatever the settings.
        /// </summary>
        public bool IsAddFoldersButtonHidden
        {
            get => Get(() =>
            {
                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage ?? false;

                return strict != true &&
                (this.Binding?.ServiceSettings?.SecureLargeFiles.Enabled != true ||
                this.Binding?.ServiceSettings?.EnableAttachFolder?.Enabled != true ||
                IsSecure == false);

            }, () => IsSecure);
        }

        /// <summary>
        /// Same rule as IsAddFoldersButtonHidden. Only the dependency list differs, and it adds
        /// FoldersHidden.
        /// </summary>
        public bool IsAddFolderDisabled
        {
            get => Get(() =>
            {
                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage ?? false;

                return strict != true &&
             (this.Binding?.ServiceSettings?.SecureLargeFiles.Enabled != true ||
             this.Binding?.ServiceSettings?.EnableAttachFolder?.Enabled != true ||
             IsSecure == false);

            }, () => FoldersHidden, () => IsSecure);
        }

        public SecureMessageModuleState OverviewState
        {
            get => Get(() => OverviewState, SecureMessageModuleState.Active);
            set => Set(value, () => OverviewState);
        }

        /// <summary>
        /// Copies the delegate to a local before testing it, so a concurrent reassignment to null
        /// between the test and the call cannot lead to a null call. With no delegate the result is
        /// false.
        /// </summary>
        public bool CheckEsignatureEnabled()
        {
            Func<SecureMessageViewModel, bool> temp = EsignatureEnabledCheckFunc;
            return temp != null && temp(this);
        }

        public SecureMessageModuleState SecurePoliciesState
        {
            get => Get(() => SecurePoliciesState, SecureMessageModuleState.Active);
            set => Set(value, () => SecurePoliciesState);
        }

        public SecureMessageModuleState SecureFilesState
        {
            get => Get(() => SecureFilesState, SecureMessageModuleState.Active);
            set => Set(value, () => SecureFilesState);
        }

        public SecureMessageModuleState EsigDocumentsState
        {
            get => Get(() => EsigDocumentsState, SecureMessageModuleState.Active);
            set => Set(value, () => EsigDocumentsState);
        }

        public SecureMessageModuleState FoldersState
        {
            get => Get(() => FoldersState, SecureMessageModuleState.Active);
            set => Set(value, () => FoldersState);
        }

        public SecureMessageModuleState TrackingState
        {
            get => Get(() => TrackingState, SecureMessageModuleState.Active);
            set => Set(value, () => TrackingState);
        }

        [JsonIgnore]
        public Func<SecureMessageViewModel, bool> EsignatureEnabledCheckFunc { get; set; }

        public bool ForceSecureConversion
        {
            get => Get(() => ForceSecureConversion, false);
            set
            {
                // Requests are ignored while IsGalvadex is true, and the stored value stays as it
                // was.
                if (IsGalvadex == false)
                    Set(value, () => ForceSecureConversion);
            }
        }

        public bool CanUserChangeActivation { get => Get(() => CanUserChangeActivation, true); set => Set(value, () => CanUserChangeActivation); }

        public SecureTideViewModel SecureTide { get => Get<SecureTideViewModel>(() => SecureTide, null); set => Set(value, () => SecureTide); }

        public SecureMessageModuleState SecureTideState { get => Get(() => SecureTideState, SecureMessageModuleState.Active); set => Set(value, () => SecureTideState); }

        public bool IsSecureTideExpanded { get => Get(() => IsSecureTideExpanded, false); set => Set(value, () => IsSecureTideExpanded); }

        public CiscoDlpViewModel CiscoDlp { get => Get<CiscoDlpViewModel>(() => CiscoDlp, null); set => Set(value, () => CiscoDlp); }

        public SecureMessageModuleState CiscoDlpState { get => Get(() => CiscoDlpState, SecureMessageModuleState.Active); set => Set(value, () => CiscoDlpState); }

        public bool IsCiscoDlpExpanded { get => Get(() => IsCiscoDlpExpanded, false); set => Set(value, () => IsCiscoDlpExpanded); }

        public MsForefrontViewModel MsForefront { get => Get<MsForefrontViewModel>(() => MsForefront, null); set => Set(value, () => MsForefront); }

        public SecureMessageModuleState MsForefrontState { get => Get(() => MsForefrontState, SecureMessageModuleState.Active); set => Set(value, () => MsForefrontState); }

        public bool IsMsForefrontExpanded { get => Get(() => IsMsForefrontExpanded, false); set => Set(value, () => IsMsForefrontExpanded); }

        /// <summary>
        /// True when any of the three DLP view models is present. It is computed on each read and
        /// has no stored value.
        /// </summary>
        public bool IsBasicDlp => this.SecureTide != null || this.CiscoDlp != null || this.MsForefront != null;

        public bool CanUserModifyOptions { get => Get(() => CanUserModifyOptions, true); set => Set(value, () => CanUserModifyOptions); }

        /// <summary>
        /// Marks FYEO as unlocked and stamps the local time. IsFyeoUnlocked stays true only for
        /// fyeoUnlockTimeOut after this stamp, and a later call restarts the window.
        /// </summary>
        public void UnlockFyeo()
        {
            Options.FYEOStatus = FyeoStatus.Ok;
            FyeoUnlockedAt = DateTime.Now;
        }

        public bool IsNotificationSent { get => Get(() => IsNotificationSent, false); set => Set(value, () => IsNotificationSent); }

        public PenInformation DefaultPortalInfo { get => Get<PenInformation>(() => DefaultPortalInfo, null); set => Set(value, () => DefaultPortalInfo); }

        public PenInformation PenInfo
        {
            get => Get<PenInformation>(() => PenInfo, null);
            set
            {
                // The value is stored only when it differs by !=. The steps below still run on
                // every assignment, including a repeat of the current value.
                if (PenInfo != value)
                    Set(value, () => PenInfo);

                // Null pen information means not secure, and nothing else is updated.
                if (value == null)
                {
                    if (IsSecure == true)
                        IsSecure = false;
                    return;
                }

                // For secure pens, guest status comes from the user level text, matched against
                // "guest" without regard to case through ToLower. For basic pens it is copied from
                // DefaultPortalInfo when one is known, and otherwise left as it was.
                if (Options != null && value?.IsBasic == false)
                {
                    Options.IsGuest = PenInfo != null && PenInfo.UserLevel != null && PenInfo.UserLevel.ToLower().Contains("guest") == true;
                }
                else if (Options != null && value?.IsBasic == true && DefaultPortalInfo != null)
                {
                    Options.IsGuest = DefaultPortalInfo.IsGuest;
                }

                // IsSecure follows IsBasic. When this assignment changes IsSecure, the setter
                // returns at once, so the guest adjustments below run only when IsSecure already
                // matched. A guest's secure pen assigned to a non-secure message therefore gets
                // its options reset only on a later assignment.
                if (PenInfo.IsBasic == false && IsSecure == false)
                {
                    IsSecure = true;
                    return;
                }
                else if (PenInfo.IsBasic == true && IsSecure == true)
                {
                    IsSecure = false;
                    return;
                }

                // Guests get the permissive defaults: FYEO and Confidential off, forward, reply
                // and both tracking options on, and every e-signature document removed. Each flag
                // is written only when it differs.
                if (Options != null && Options.IsGuest)
                {
                    if (Options.IsFYEO)
                        Options.IsFYEO = false;

                    if (Options.IsConfidential)
                        Options.IsConfidential = false;

                    if (Options.AllowForward == false)
                        Options.AllowForward = true;

                    if (Options.AllowReply == false)
                        Options.AllowReply = true;

                    if (Options.ShareTracking == false)
                        Options.ShareTracking = true;

                    if (Options.AllowTracking == false)
                        Options.AllowTracking = true;

                    ESignatureDocuments.Clear();
                }
            }
        }

        public string UploadLimitText
        {
            get { return Get<string>(() => UploadLimitText, null); }
            set { Set(value, () => UploadLimitText); }
        }

        public string UploadLimitTooltipText
        {
            get { return Get<string>(() => UploadLimitTooltipText, null); }
            set { Set(value, () => UploadLimitTooltipText); }
        }

        /// <summary>
        /// When the settings are absent, both limits fall back to the given default and large-file
        /// upload counts as unavailable. The first limit comes from MaxMessageFileSizeBytes and the
        /// second from MaxMessageFileSizeLimitBytes. Only the first feeds the tooltip.
        /// </summary>
        public void SetUploadLimitTexts(long defaultUploadLimitBytes)
        {
            var settings = this.Binding?.ServiceSettings;

            long settingsMaxLimitBytes = settings?.MaxMessageFileSizeBytes ?? defaultUploadLimitBytes;
            long actualMaxLimitBytes = settings?.MaxMessageFileSizeLimitBytes ?? defaultUploadLimitBytes;
            bool canUploadLargeFile = settings?.SecureLargeFiles?.Enabled ?? false;
            UploadLimitText = MessageUploadLimitProvider.GetMessageUploadLimitText(
                  settingsMaxLimitBytes,
                  actualMaxLimitBytes,
                  canUploadLargeFile);

            UploadLimitTooltipText = MessageUploadLimitProvider.GetMessageUploadLimitTooltipText(
                settingsMaxLimitBytes);
        }

        [JsonConverter(typeof(JsonPropertyConverter<IAccountBinding>))]
        public IAccountBinding Binding { get; set; }

        /// <summary>
        /// Setting this to true also re-arms SetBasic, so its next call attaches the
        /// basic-to-secure handlers again. Setting it to false leaves that flag unchanged.
        /// </summary>
        public bool AllowSwitchToBasic
        {
            get => Get(() => AllowSwitchToBasic, false);
            set
            {
                Set(value, () => AllowSwitchToBasic);

                if (value)
                    autoBasicToSecureEnabled = false;
            }
        }

        /// <summary>
        /// Raises a change notice named ParticipantsChanged, which is the method's name and matches
        /// no property of this class.
        /// </summary>
        public void ParticipantsChanged()
        {
            RaisePropertyChangedEvent("ParticipantsChanged", false);
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> AttachmentsChanged;

        public event EventHandler<NotifyCollectionChangedEventArgs> EsigDocumentsChanged;

        public event EventHandler<NotifyCollectionChangedEventArgs> FoldersChanged;

        public string LogInTimerDisplayText { get => Get<string>(() => LogInTimerDisplayText, null); set => Set(value, () => LogInTimerDisplayText); }

        public NewMessageDetailsViewModel NewMessageDetails { get => Get(() => NewMessageDetails, (NewMessageDetailsViewModel)null); private set => Set(value, () => NewMessageDetails); }

        public bool IsSecure { get => Get(() => IsSecure, false); set => Set(value, () => IsSecure); }

        public Guid MessageGuid { get => Get(() => MessageGuid, (Guid)default); set => Set(value, () => MessageGuid); }

        public Guid ConversationGuid { get => Get(() => ConversationGuid, (Guid)default); set => Set(value, () => ConversationGuid); }

        public TrackingInformation TrackingInfo { get => Get<TrackingInformation>(() => TrackingInfo, null); set => Set(value, () => TrackingInfo); }

        public ObservableCollection<PelleMexParticipant> Participants { get => Get(() => Participants,
                                                                  (ObservableCollection<PelleMexParticipant>)null); private set => Set(value, () => Participants); }

        /// <summary>
        /// First participant whose recipient type is "FR:", or null when there is none.
        /// </summary>
        public PelleMexParticipant FromParticipant
        {
            get
            {
                return Participants.FirstOrDefault(p => p.RecipientType == "FR:");
            }
        }

        public bool ShowUserActivations { get => Get(() => ShowUserActivations, false); set => Set(value, () => ShowUserActivations); }

        [JsonIgnore]
        public ObservableCollection<PenInformation> UserActivations { get => Get(() => UserActivations, (ObservableCollection<PenInformation>)null); private set => Set(value, () => UserActivations); }

        public ObservableCollection<PenInformation> SecureUserActivations { get => Get(() => SecureUserActivations, (ObservableCollection<PenInformation>)null); private set => Set(value, () => SecureUserActivations); }

        /// <summary>
        /// Builds the basic-mail notice by filling {type} with the normal-compose resource text and
        /// {productName} with GetProductName. That text is then handed to Get, under the property's
        /// name, as the fallback value. The text is rebuilt on every read.
        /// </summary>
        public string BasicMessage
        {
            get
            {
                var resource = SecMsgResources.Instance[SecMsgResourceKey.Pellemex.BASIC_EMAIL_INFO_COMPOSE]
                  .Replace("{type}", SecMsgResources.Instance[SecMsgResourceKey.Pellemex.BASIC_EMAIL_INFO_COMPOSE_TYPE.NORMAL])
                  .Replace("{productName}", GetProductName());
                return Get(resource, nameof(BasicMessage));
            }
            set => Set(value, () => BasicMessage);
        }

        /// <summary>
        /// With session abc, the result is the web app link followed by ?t=abc&amp;mg= and the
        /// message GUID as 32 hex digits without hyphens, which is the N format. Both values are
        /// inserted as given.
        /// </summary>
        public string GetMessageUri(string webAppLink, string session)
        {
            return $"{webAppLink}?t={session}&mg={MessageGuid:N}";
        }

        public string NotifySenderButtonText { get => Get<string>(() => NotifySenderButtonText, null); set => Set(value, () => NotifySenderButtonText); }

        public bool ShowNotifySenderButton { get => Get<bool>(() => ShowNotifySenderButton, false); set => Set(value, () => ShowNotifySenderButton); }

        [JsonIgnore]
        public object ImplementationData { get; set; }

        [JsonIgnore]
        public ICommand ShowTrackingNumberCommand { get; set; }

        [JsonIgnore]
        public ICommand ShowPenInformationCommand { get; set; }

        [JsonIgnore]
        public ICommand RefreshCommand { get; set; }

        [JsonIgnore]
        public ICommand NotifySender { get; set; }

        [JsonIgnore]
        public ICommand ShowInWebAppCommand { get => Get<ICommand>(() => ShowInWebAppCommand, null); set => Set(value, () => ShowInWebAppCommand); }

        [JsonIgnore]
        public ICommand AddEsigDocumentCommand { get; set; }

        [JsonIgnore]
        public ICommand ReportAnErrorCommand { get; set; }

        [JsonIgnore]
        public ICommand RetrieveFyeoCommand { get; set; }

        [JsonIgnore]
        public ICommand RecallCommand { get; set; }

        [JsonIgnore]
        public ICommand RetrieveCommand { get; set; }

        [JsonIgnore]
        public ICommand UnblockActivationCommand { get; set; }

        [JsonIgnore]
        public ICommand LogInCommand { get; set; }

        [JsonIgnore]
        public ICommand SwitchSecureCommand { get; set; }

        [JsonIgnore]
        public ICommand ToggleAllowForwardCommand { get; set; }

        [JsonIgnore]
        public ICommand ToggleAllowReplyCommand { get; set; }

        [JsonIgnore]
        public ICommand ToggleFyeoCommand { get; set; }

        [JsonIgnore]
        public ICommand ToggleConfidentialCommand { get; set; }
        [JsonIgnore]
        public ICommand ToggleMessageExpiryCommand { get; private set; }
        [JsonIgnore]
        public ICommand ToggleEnableTrackingCommand { get; set; }

        [JsonIgnore]
        public ICommand ToggleShareTrackingCommand { get; set; }

        [JsonIgnore] 
        public ICommand OpenExpiryFormCommand { get; private set; }

        [JsonIgnore]
        public ICommand AddSecureFileCommand { get; set; }

        [JsonIgnore]
        public ICommand AddFolderCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllDocsCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllCombineFilesCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllFileCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllDocsCombineFilesCommand { get; set; }

        [JsonIgnore]
        public ICommand DownloadAllDocsFileCommand { get; set; }

        [JsonIgnore]
        public ICommand PoweredByCommand { get; set; }

        [JsonIgnore]
        public bool IsReading { get => Get(() => IsReading, false); set => Set(value, () => IsReading); }

        [JsonIgnore]
        public bool IsEditing { get => Get(() => IsEditing, false); set => Set(value, () => IsEditing); }

        public bool IsReady { get => Get(() => IsReady, false); set => Set(value, () => IsReady); }

        public bool IsInlineResponseParent { get; set; }

        /// <summary>
        /// Acts only when the registry switch is explicitly true. Tracking is then available only
        /// when both arguments are true, with null counting as not true. For example, enabled true
        /// with canUserModifyOptions false sets TrackingDisabled and turns both tracking options
        /// off. Otherwise nothing changes.
        /// </summary>
        public void SetMessageTrackingValues(bool? messageTrackingEnabled, bool? canUserModifyOptions)
        {
            if (RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage == true)
            {
                TrackingDisabled = !(messageTrackingEnabled == true && canUserModifyOptions == true);
                Options.AllowTracking = !TrackingDisabled;
                Options.ShareTracking = !TrackingDisabled;
            }
        }

        /// <summary>
        /// Shown only when expiry is allowed (true, not null) and either the details pane is
        /// expanded or an expiry is already set.
        /// </summary>
        public void SetMessageExpiryInfoDisplayedValue(bool? canUserSetExpiry)
        {
            MessageExpiryInfoDisplayed = (canUserSetExpiry == true && IsDetailsExpanded) || (canUserSetExpiry == true && Options.IsExpirySet);
        }

        /// <summary>
        /// The checks run in order and the first match wins. No pen or no options collapses it, and
        /// so does FYEO being neither enabled for the pen nor set on the message. A secure message
        /// with FYEO set shows it. A secure message with expanded details shows it when the
        /// composing FYEO control is allowed. Anything else collapses it. When the result differs
        /// from the one computed before, FyeoInfoVisibility, which reads this property, is also
        /// raised.
        /// </summary>
        public Visibility FyeoVisibility
        {
            get =>
                 Get(() =>
                 {
                     Visibility visibility;
                     if (PenInfo == null || Options == null)
                         visibility = Visibility.Collapsed;
                     else if (!this.PenInfo.IsFyeoEnabled && !this.Options.IsFYEO)
                         visibility = Visibility.Collapsed;
                     else if (IsSecure && Options.IsFYEO)
                         visibility = Visibility.Visible;
                     else if (IsSecure && IsDetailsExpanded && IsFyeoForComposingMessageVisible)
                         visibility = Visibility.Visible;
                     else
                         visibility = Visibility.Collapsed;

                     if (visibility != _previousFyeoVisibility)
                     {
                         _previousFyeoVisibility = visibility;
                         // dependent visibility on view!
                         RaisePropertyChangedEvent(() => this.FyeoInfoVisibility);
                     }

                     return visibility;
                 },
                 () => IsESOExpanded, () => IsDetailsExpanded, () => IsSecure, () => IsFoldersExpanded, () => CanUserModifyOptions, () => PenInfo, () => Options.IsFYEO, () => PenInfo.IsFyeoEnabled);
        }

        /// <summary>
        /// Last value computed by FyeoVisibility, used only to detect a change. It starts
        /// Collapsed, so the first Visible result triggers the dependent notice.
        /// </summary>
        Visibility _previousFyeoVisibility = Visibility.Collapsed;

        /// <summary>
        /// Covers the non-secure composing case. It is visible only when the default portal enables
        /// FYEO, the message is neither being read nor secure, the ESO section is expanded and the
        /// composing FYEO control is allowed.
        /// </summary>
        public Visibility BasicFyeoVisibility
        {
            get =>
                Get(()=> 
                DefaultPortalInfo != null &&
                DefaultPortalInfo.IsFyeoEnabled == true && IsReading == false && IsSecure == false
                && IsESOExpanded == true && IsFyeoForComposingMessageVisible == true ?
                Visibility.Visible : Visibility.Collapsed, () => IsESOExpanded, () => IsSecure, () => CanUserModifyOptions, () => DefaultPortalInfo, () => DefaultPortalInfo.IsFyeoEnabled, () => IsReading);
        }

        /// <summary>
        /// Ordered checks, first match wins. It collapses when Confidential is neither enabled for
        /// the pen nor set on the message, or when the binding uses user-driven single sign-on.
        /// While reading, it shows if the ESO section is expanded or the message is confidential.
        /// While composing a secure message, it shows when options are locked but the message is
        /// confidential, or when details are expanded.
        /// </summary>
        public Visibility ConfidentialVisibility
        {
            get =>
                 Get(() =>
                 {
                     if (PenInfo == null || Options == null)
                         return Visibility.Collapsed;
                     if (!this.PenInfo.IsConfidentialEnabled && !this.Options.IsConfidential)
                         return Visibility.Collapsed;
                     if (this.Binding?.IsUserDrivenSso == true)
                         return Visibility.Collapsed;
                     if (IsReading == true)
                     {
                         if (!IsESOExpanded && !Options.IsConfidential)
                             return Visibility.Collapsed;
                         else
                             return Visibility.Visible;
                     }
                     if (this.IsSecure == true && this.CanUserModifyOptions == false && this.Options.IsConfidential == true)
                         return Visibility.Visible;
                     if (this.IsSecure && IsDetailsExpanded)
                         return Visibility.Visible;
                     return Visibility.Collapsed;

                 }, () => IsESOExpanded, () => IsDetailsExpanded, () => IsSecure, () => CanUserModifyOptions, () => PenInfo, () => Options.IsConfidential, () => PenInfo.IsConfidentialEnabled);
        }

        /// <summary>
        /// Non-secure composing counterpart. It needs pen information and a default portal that
        /// enables Confidential, the message not being read and not secure, and the ESO section
        /// expanded. Unlike the FYEO variant, it does not check the composing-visibility rule for
        /// guests.
        /// </summary>
        public Visibility BasicConfidentialVisibility
        {
            get =>
                Get(() =>
                PenInfo != null && DefaultPortalInfo != null &&
                DefaultPortalInfo.IsConfidentialEnabled == true && IsReading == false &&
                IsSecure == false && IsESOExpanded == true ? Visibility.Visible
                : Visibility.Collapsed, () => IsESOExpanded, () => IsSecure, () => CanUserModifyOptions, () => DefaultPortalInfo, () => DefaultPortalInfo.IsConfidentialEnabled);
        }

        /// <summary>
        /// While composing, it is shown if either the secure or the basic FYEO indicator is
        /// visible. While reading it copies FyeoVisibility, because the basic variant is always
        /// collapsed then.
        /// </summary>
        public Visibility FyeoInfoVisibility { get => Get(() => IsReading == false ? (FyeoVisibility != Visibility.Visible && BasicFyeoVisibility != Visibility.Visible ? Visibility.Collapsed : Visibility.Visible) : FyeoVisibility, () => FyeoVisibility, () => BasicFyeoVisibility); }

        /// <summary>
        /// Same combination for Confidential: either variant counts while composing, and only
        /// ConfidentialVisibility counts while reading.
        /// </summary>
        public Visibility ConfidentialInfoVisibility { get => Get(() => IsReading == false ? (ConfidentialVisibility != Visibility.Visible && BasicConfidentialVisibility != Visibility.Visible ? Visibility.Collapsed : Visibility.Visible) : ConfidentialVisibility, () => ConfidentialVisibility, () => BasicConfidentialVisibility); }

        /// <summary>
        /// Collapsed when neither info indicator shows. When one shows and details are expanded,
        /// the separator is visible. With details collapsed, it shows only if FYEO or Confidential
        /// is actually set on the message.
        /// </summary>
        public Visibility MailOptionSeparatorVisibility
        {
            get =>
                Get(() =>
                {
                    return ConfidentialInfoVisibility != Visibility.Collapsed || FyeoInfoVisibility != Visibility.Collapsed ? !IsDetailsExpanded ? !Options.IsFYEO && !Options.IsConfidential ? Visibility.Collapsed : Visibility.Visible : Visibility.Visible : Visibility.Collapsed;
                }, () => ConfidentialInfoVisibility, () => FyeoInfoVisibility, () => IsDetailsExpanded, () => Options.IsFYEO, () => Options.IsConfidential);
        }

        public bool MessageExpiryInfoDisplayed { get => Get(() => MessageExpiryInfoDisplayed, false); set => Set(value, () => MessageExpiryInfoDisplayed); }

        public bool NeverSend { get => Get(() => NeverSend, false); set => Set(value, () => NeverSend); }

        public bool DiscardOnClose { get => Get(() => DiscardOnClose, false); set => Set(value, () => DiscardOnClose); }

        /// <summary>
        /// A pending LockSend handle or NeverSend blocks sending. Otherwise basic messages are
        /// ready. A secure message needs NewMessageDetails: it is ready when its pre-create task
        /// ran to completion, or, failing that, when a message GUID has already been assigned. For
        /// example, a faulted pre-create task with an empty GUID gives false.
        /// </summary>
        public bool ReadyToSend
        {
            get
            {
                // Only RanToCompletion counts; a missing, running, faulted or cancelled task does
                // not.
                bool PreCreateIsDone(Task t)
                {
                    if (t == null)
                        return false;
                    if (t.IsCompleted == false)
                        return false;
                    if (t.Status != TaskStatus.RanToCompletion)
                        return false;
                    return true;
                }
                if (NeverSend == false && SendDelays == 0)
                {
                    if (IsSecure)
                    {
                        if (NewMessageDetails != null)
                        {
                            if (!PreCreateIsDone(NewMessageDetails.PreCreateTask))
                                return NewMessageDetails.MessageGuid != default(Guid);

                            return true;
                        }
                        else
                            return false;
                    }

                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Count of outstanding LockSend handles. It is changed only through Interlocked, and
        /// ReadyToSend requires it to be zero.
        /// </summary>
        int SendDelays = 0;

        /// <summary>
        /// Each call adds one hold and returns a handle whose disposal removes it. Two overlapping
        /// holds give a count of 2, and sending stays blocked until both handles are disposed.
        /// </summary>
        public IDisposable LockSend()
        {
            Interlocked.Increment(ref SendDelays);

            return new ActionOnDispose(() => Interlocked.Decrement(ref SendDelays));
        }

        public string OutlookId { get => Get<string>(() => OutlookId, null); set => Set(value, () => OutlookId); }

        public IDictionary<string, string> Extensions { get; private set; }

        [JsonIgnore]
        public bool ParticipantsLoadedFromCache { get; set; }

        public bool IsExpired { get => Get(() => IsExpired, false); set => Set(value, () => IsExpired); }

        public bool HasAccess { get => Get(() => HasAccess, true); set => Set(value, () => HasAccess); }

        public ConcurrentBag<Task> PendingTasks { get; private set; }

        bool disposedValue = false;

        /// <summary>
        /// The base class is disposed on every call. The held item is disposed and counted only on
        /// the first call, because disposedValue is set afterwards. Later calls, including the one
        /// from the finalizer, skip that step.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (Item != null)
                {
                    Interlocked.Increment(ref disposeItemCount);
                    Item.Dispose();
                }

                Item = null;
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs Dispose(false) when the object is collected without having been disposed.
        /// </summary>
        ~SecureMessageViewModel()
        {
            Dispose(false);
        }

        public bool IsConnectedToView { get => Get(() => IsConnectedToView, false); set => Set(value, () => IsConnectedToView); }

        public bool IsInlineResponse { get; set; }

        public bool IsExplorer { get; set; }

        public bool IsReadOnlyDraft { get => Get(() => IsReadOnlyDraft, false); set => Set(value, () => IsReadOnlyDraft); }

        [JsonIgnore]
        public bool StartedByAutomation { get; set; }

        public CancellationToken Token { get; set; }

        public string PreCreateTaskId { get; set; }

        public event EventHandler<ParticipantsChangedEventArgs> MailParticipantsChanged;

        /// <summary>
        /// Carried to MailParticipantsChanged subscribers. A subscriber sets Cancel to reject the
        /// change, and ChangeParticipants reads it back after raising the event.
        /// </summary>
        public class ParticipantsChangedEventArgs : EventArgs
        {
            public SecureMessageViewModel ViewModel { get; set; }
            public List<string> Removed { get; private set; }
            public List<string> Added { get; private set; }
            public string RecipientType { get; private set; }
            public bool Cancel { get; set; }

            public ParticipantsChangedEventArgs(SecureMessageViewModel vm, List<string> added, List<string> removed, string type)
            {
                ViewModel = vm;
                Removed = removed;
                Added = added;
                RecipientType = type;
            }
        }

        /// <summary>
        /// Both sequences are copied to lists first, so each is enumerated once and a null argument
        /// fails here. Subscribers are notified only when something was added or removed; with no
        /// change the call returns true without an event. For example, adding one address while a
        /// handler sets Cancel returns false.
        /// </summary>
        public bool ChangeParticipants(IEnumerable<string> added, IEnumerable<string> removed, string type)
        {
            var addedList = added.ToList();
            var removedList = removed.ToList();

            var args = new ParticipantsChangedEventArgs(this, addedList, removedList, type);

            if (addedList.Any() || removedList.Any())
                MailParticipantsChanged.RaiseEvent(this, args);

            return !args.Cancel;
        }

        public bool IsSending { get; set; }

        /// <summary>
        /// Flattens the in-place signature drafts of every e-signature document into a new list, in
        /// collection order.
        /// </summary>
        public List<SignatureDraft> GetAllInPlaceDraftSignatures()
        {
            var inPlaceDrafts = new List<SignatureDraft>();

            foreach (var doc in ESignatureDocuments)
                inPlaceDrafts.AddRange(doc.InPlaceSignatures);

            return inPlaceDrafts;
        }

        /// <summary>
        /// True when neither collection holds an item that is both included and not linked. Linked
        /// or excluded items do not count as new.
        /// </summary>
        public bool NoNewAttachmentsOrESigDocumentsHasBeenAddedIntoMessage =>
            Attachments.Where(attachment => !attachment.IsLinked && attachment.IsIncluded).Count() == 0 &&
            ESignatureDocuments.Where(eSignatreDocument => !eSignatreDocument.IsLinked && eSignatreDocument.IsIncluded).Count() == 0;

        public bool SharedSentItemsReadRights { get; set; }
        public bool DisableSharedSentItemsReadRights { get; set; }
        #endregion Properties

        #region PRIVATE: Private Methods

        /// <summary>
        /// First account binding flagged IsDefault, or null when the shared list is null or has no
        /// such binding.
        /// </summary>
        private SecMsg.ClientLib.Utilities.IAccountBinding GetDefaultSecureAccount()
        {
            return SecureAccountBindings?.Where(x => x.IsDefault).FirstOrDefault();
        }

        /// <summary>
        /// Maps the default account's product type to its localized name. No default account, no
        /// settings, or any other product type falls back to the no-default-portal text.
        /// </summary>
        private static string GetProductName()
        {
            var temp = SecureAccountBindings?.Where(x => x.IsDefault).FirstOrDefault()?.ServiceSettings?.ProductType;

            if (temp != null)
            {
                if (temp == ProductTypeEnum.SecureFileSharing)
                    return SecMsgResources.Instance[SecMsgResourceKey.ProductName.SecureFileSharing];
                if (temp == ProductTypeEnum.SecureFileSharingAdvanced)
                    return SecMsgResources.Instance[SecMsgResourceKey.ProductName.SecureFileSharingAdvanced];
                if (temp == ProductTypeEnum.EmailMessagePrivacy)
                    return SecMsgResources.Instance[SecMsgResourceKey.ProductName.EmailMessagePrivacy];
                if (temp == ProductTypeEnum.SecureLargeFile)
                    return SecMsgResources.Instance[SecMsgResourceKey.ProductName.SecureLargeFile];
            }

            return SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ExplorerTab.NoDefaultPortal];

        }

        #endregion PRIVATE: Private Methods

        #region PUBLIC: Public Properties

        public string ErrorMessage { get => Get(() => ErrorMessage, (string)null); set => Set(value, () => ErrorMessage); }

        public bool IsColourMode { get => Get(() => IsColourMode, false); set => Set(value, () => IsColourMode); }

        public Brush BackgroundColor { get => Get(() => BackgroundColor, new SolidColorBrush(Colors.White)); set => Set(value, () => BackgroundColor); }

        public bool ShowUnblockActivation { get => Get(() => ShowUnblockActivation, false); set => Set(value, () => ShowUnblockActivation); }

        public bool ShowRetryButton { get => Get(() => ShowRetryButton, true); set => Set(value, () => ShowRetryButton); }
        public bool ShowLogInButton { get => Get(() => ShowLogInButton, false); set => Set(value, () => ShowLogInButton); }

        public bool ShowDownloadAll { get => Get(() => ShowDownloadAll, false); set => Set(value, () => ShowDownloadAll); }

        public bool ShowOldDownloadAll { get => Get(() => ShowOldDownloadAll, false); set => Set(value, () => ShowOldDownloadAll); }

        public DownloadAllAttachment DownloadAllSecureFile
        {
            get => Get(() => DownloadAllSecureFile, (DownloadAllAttachment)null);
            set => Set(value, () => DownloadAllSecureFile);
        }

        public DownloadAllAttachment DownloadAllDocForApproval
        {
            get => Get(() => DownloadAllDocForApproval, (DownloadAllAttachment)null);
            set => Set(value, () => DownloadAllDocForApproval);
        }

        public bool ShowDownloadAllEsigs { get => Get(() => ShowDownloadAllEsigs, false); set => Set(value, () => ShowDownloadAllEsigs); }

        public bool ShowOldDownloadAllEsigs { get => Get(() => ShowOldDownloadAllEsigs, false); set => Set(value, () => ShowOldDownloadAllEsigs); }

        public bool CanUseDownloadAll { get; set; }

        public int ErrorCode { get => Get(() => ErrorCode, 0); set => Set(value, () => ErrorCode); }

        public string RetrievalStatus { get => Get(() => RetrievalStatus, null); set => Set(value, () => RetrievalStatus); }

        public bool IsRecalled { get => Get(() => IsRecalled, false); set => Set(value, () => IsRecalled); }

        public bool IsInbox { get => Get(() => IsInbox, true); set => Set(value, () => IsInbox); }

        public MessageDetails Details { get => Get(() => Details, (MessageDetails)null); set => Set(value, () => Details); }

        public MailOptions Options
        {
            get => Get(() => Options, (MailOptions)null);
            // Before storing, stamps guest status on the incoming options from the current pen's
            // user level, matched against "guest" without regard to case. Without pen information
            // the incoming flag is kept.
            set
            {
                if (PenInfo != null && value != null)
                    value.IsGuest = PenInfo.UserLevel != null && PenInfo.UserLevel.ToLower().Contains("guest");

                Set(value, () => Options);
            }
        }

        public bool IsStoreInOlAllowed { get => Get(() => this.IsStoreInOlAllowed, false); set => Set(value, () => IsStoreInOlAllowed); }

        public string E2k { get => Get<string>(() => E2k, null); set => Set(value, () => E2k); }

        public string RecallReason { get => Get<string>(() => RecallReason, string.Empty); set => Set(value, () => RecallReason); }

        public bool TrackingDisabled { get => Get(() => TrackingDisabled, true); set => Set(value, () => TrackingDisabled); }

        public bool IsFYEORequired
        {
            get => Get(() => IsFYEORequired, false);
            set => Set(value, () => IsFYEORequired);
        }

        /// <summary>
        /// IsFyeoUnlocked setting is cleared after certain time, because it has no actual meaning if message is already opened after some time
        /// </summary>
        public bool? IsFyeoUnlocked
        {
            // Null when FYEO is not required. False when UnlockFyeo has never run, because the
            // default stamp equals DateTime.MinValue. Otherwise true while less than two minutes
            // have passed: 90 seconds after unlocking gives true, and 120 seconds gives false.
            get
            {
                if (!IsFYEORequired)
                    return null;

                if (FyeoUnlockedAt == DateTime.MinValue)
                    return false;

                return DateTime.Now - FyeoUnlockedAt < fyeoUnlockTimeOut;
            }
        }

        /// <summary>
        /// Set in UnlockFyeo method
        /// </summary>
        public DateTime FyeoUnlockedAt { get => Get(() => FyeoUnlockedAt, default(DateTime)); private set => Set(value, () => FyeoUnlockedAt); }

        public bool IsRetrievable { get => Get(() => IsRetrievable, false); set => Set(value, () => IsRetrievable); }

        public bool IsRetrieved { get => Get(() => IsRetrieved, false); set => Set(value, () => IsRetrieved); }

        public ObservableCollection<MailAttachment> Attachments { get => Get(() => Attachments, (ObservableCollection<MailAttachment>)null); private set => Set(value, () => Attachments); }

        public ObservableCollection<ESignatureAttachmentViewModel> ESignatureDocuments { get => Get(() => ESignatureDocuments, null); set => Set(value, () => ESignatureDocuments); }

        public ObservableCollection<FolderAttachmentViewModel> Folders { get => Get(() => Folders, null); set => Set(value, () => Folders); }

        public bool IsGalvadex { get => Get(() => IsGalvadex, false); set => Set(value, () => IsGalvadex); }

        #region Visibility Managers for module based views

        public bool IsESOExpanded { get => Get(() => IsESOExpanded, false); set => Set(value, () => IsESOExpanded); }
        public bool IsDetailsExpanded { get => Get(() => IsDetailsExpanded, false); set => Set(value, () => IsDetailsExpanded); }

        public bool IsError
        {
            get => this.State == PelleMexState.ErrorMaximized;
        }

        public bool IsRealTimeTrackingVisible
        {
            // Unless the inbox hide switch is explicitly true, tracking is always shown. With the
            // switch on, the default account's tracking setting decides, and a missing setting
            // counts as enabled.
            get
            {
                bool? strict = RegistryUtils.HideDisabledFunctionalityInInboxFolder ?? false;

                if (strict == false)
                    return true;

                return GetDefaultSecureAccount()?.ServiceSettings?.MessageTracking?.Enabled ?? true;
            }
        }
        /// <summary>
        /// The current IsConfidential option is passed to Get as the default value;
        /// SetReadingSecurityPoliciesVisibility sets this property explicitly.
        /// </summary>
        public bool IsConfidentialVisible { get => Get(() => IsConfidentialVisible, Options.IsConfidential); set => Set(value, () => IsConfidentialVisible); }
        public bool IsFYEOVisible { get => Get(() => IsFYEOVisible, Options.IsFYEO); set => Set(value, () => IsFYEOVisible); }

        /// <summary>
        /// When the inbox hide switch is not true, all three policies are shown. Otherwise each one
        /// shows when the account enables it for a non-guest user, or when the message already
        /// carries that option. A confidential message therefore keeps its indicator even if the
        /// account has Confidential off.
        /// </summary>
        public void SetReadingSecurityPoliciesVisibility()
        {
            bool? strict = RegistryUtils.HideDisabledFunctionalityInInboxFolder ?? false;


            if (strict == false)
            {

                IsConfidentialVisible = true;
                IsFYEOVisible = true;
                IsMessageExpiryVisible = true;
                return;
            }

            bool isGuestUser = false;

            // The user group type is matched by exact enum member name. An empty or unrecognized
            // type leaves the user treated as not a guest.
            if (Enum.TryParse(Binding?.UserSettings?.UserGroup?.Type ?? string.Empty, out UserGroupEnum result) && result == UserGroupEnum.Guest)
                isGuestUser = true;

            IsConfidentialVisible = (Binding?.ServiceSettings?.Confidential?.Enabled == true && !isGuestUser) || Options.IsConfidential;
            IsFYEOVisible = (Binding?.ServiceSettings?.FYEO?.Enabled == true && !isGuestUser) || Options.IsFYEO;
            IsMessageExpiryVisible = (Binding?.ServiceSettings?.MessageExpiry?.Enabled == true && !isGuestUser) || Options.IsExpirySet;
        }

        public bool IsFyeoForComposingMessageVisible
        {
            get
            {
                var binding = this.GetDefaultSecureAccount();

                // A guest in the default account's user group never sees the composing FYEO
                // control, whatever the registry says.
                if (Enum.TryParse(binding?.UserSettings?.UserGroup?.Type ?? string.Empty, out UserGroupEnum result) && result == UserGroupEnum.Guest)
                    return false;

                // An explicit false shows the control, as nothing unused is hidden. A null registry
                // value falls through to the account setting, which counts as enabled when unknown.
                bool? strict = RegistryUtils.HideUnusedFunctionalityMessageDetailsComposingMessage;

                if (strict == false)
                    return true;


                return binding?.ServiceSettings?.FYEO?.Enabled ?? true;
            }
        }

        public bool IsMessageExpiryVisible { get => Get(() => IsMessageExpiryVisible, Options.IsExpirySet); set => Set(value, () => IsMessageExpiryVisible); }

        /// <summary>
        /// Visible unless the inbox hide switch is explicitly true and the default account
        /// explicitly disables e-signatures. A missing setting counts as enabled.
        /// </summary>
        public bool IsESignaturesVisible { get => RegistryUtils.HideDisabledFunctionalityInInboxFolder != true || (GetDefaultSecureAccount()?.ServiceSettings?.ESignatures?.Enabled ?? true); }

        /// <summary>
        /// With the switch on, both large files and folder attachment must be explicitly enabled on
        /// the default account. Unlike the tracking and e-signature checks, a missing setting hides
        /// folders here.
        /// </summary>
        public bool IsFoldersVisible
        {
            get
            {
                bool? strict = RegistryUtils.HideDisabledFunctionalityInInboxFolder ?? false;

                if (strict == false)
                    return true;

                return GetDefaultSecureAccount()?.ServiceSettings?.SecureLargeFiles?.Enabled == true &&
                    GetDefaultSecureAccount()?.ServiceSettings?.EnableAttachFolder?.Enabled == true;
            }
        }

        /// <summary>
        /// With checkCounts false, every section switches to Loading. With it true, the three item
        /// sections switch only when they hold items and otherwise keep their state: two
        /// attachments and no folders put SecureFilesState into Loading and leave FoldersState as
        /// it was. An error view is switched back to reading first, and the overview, policies and
        /// tracking states always go to Loading.
        /// </summary>
        public void StartLoading(bool checkCounts = false)
        {
            var temp = SecureMessageModuleState.Loading;
            this.EsigDocumentsState = checkCounts ? (this.ESignatureDocuments.Any() ? temp : EsigDocumentsState) : temp;
            this.SecureFilesState = checkCounts ? (this.Attachments.Any() ? temp : SecureFilesState) : temp;
            this.FoldersState = checkCounts ? (this.Folders.Any() ? temp : FoldersState) : temp;
            if (this.IsError)
                SetReading();
            this.OverviewState = temp;
            this.SecurePoliciesState = temp;
            this.TrackingState = temp;
        }

        /// <summary>
        /// Returns all six sections set by StartLoading to Active, whatever their earlier state.
        /// SecureTideState, CiscoDlpState and MsForefrontState are not touched.
        /// </summary>
        public void StopLoading()
        {
            var temp = SecureMessageModuleState.Active;
            this.EsigDocumentsState = temp;
            this.SecureFilesState = temp;
            this.FoldersState = temp;
            this.OverviewState = temp;
            this.SecurePoliciesState = temp;
            this.TrackingState = temp;
        }

        public bool HasAttachments { get => Get(() => HasAttachments, false); set => Set(value, () => HasAttachments); }

        public bool HasEsigDocuments { get => Get(() => HasEsigDocuments, false); set => Set(value, () => HasEsigDocuments); }

        public bool HasFolders { get => Get(() => HasFolders, false); set => Set(value, () => HasFolders); }

        public bool IsEsignatureDocsExpanded { get => Get(() => IsEsignatureDocsExpanded, false); set => Set(value, () => IsEsignatureDocsExpanded); }

        public bool IsAttachmentsExpanded { get => Get(() => IsAttachmentsExpanded, false); set => Set(value, () => IsAttachmentsExpanded); }

        public bool IsFoldersExpanded { get => Get(() => IsFoldersExpanded, false); set => Set(value, () => IsFoldersExpanded); }

        public bool IsTrackingExpanded { get => Get(() => IsTrackingExpanded, false); set => Set(value, () => IsTrackingExpanded); }
        #endregion

        public string Subject
        {
            get => Get(() => Subject, (string)null);
            set => Set(value, () => Subject);
        }

        public string CountHeader
        {
            get => Get<string>(() => CountHeader, null);
            set => Set(value, () => CountHeader);
        }

        public string EntryId
        {
            get => Get<string>(() => EntryId, null);
            set => Set(value, () => EntryId);
        }

        /// <summary>
        /// Clear raises a reset on Participants, and its handler rewrites CountHeader with a count
        /// of 0. A change notice for CountHeader is then raised again.
        /// </summary>
        public void ClearParticipants()
        {
            this.Participants.Clear();
            this.RaisePropertyChangedEvent(() => CountHeader);
        }

        /// <summary>
        /// Write-only from outside because the getter is private. SaveInOutlook calls it only when
        /// it is set.
        /// </summary>
        [JsonIgnore]
        public Func<MenuInfo, Task> SaveInOutlookFunc { private get; set; }
        /// <summary>
        /// Does nothing when no save function is assigned. Otherwise it awaits the function, so the
        /// function's exceptions reach the caller.
        /// </summary>
        public async Task SaveInOutlook(MenuInfo inf)
        {
            if (SaveInOutlookFunc != null)
                await SaveInOutlookFunc(inf);
        }

        public Task PendingTaskBeforeDispose { get; set; }
        #endregion PUBLIC: Public Properties
    }
}
