/*
 * Holds one account binding (an email address, its PEN and its session data) as a
 * JSON-serializable object, and the type is marked obsolete. The constructors lower-case the email
 * and key, set defaults, and build a session member list tied to the guid. The PEN is resolved
 * lazily through the getActivationPEN delegate, which must be assigned before pen, penUrl or
 * GetCaption are read unless a PEN was set directly. A single token field backs both sessionToken
 * and ssoToken, and a non-SSO token lapses one hour after the last PEN directory check. Package
 * and feature data arrive as JSON strings through SetJsonPackageFeatures and are parsed and cached
 * on first read. A nested dictionary type fills in default help-menu features for keys the package
 * does not supply.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.Legacy.svcData;
using Newtonsoft.Json;
using SecureMessaging.Common.Serialization;

namespace galvadex.Client
{
    /// <summary>
    /// Because of the Obsolete attribute, every use of this type raises a compiler warning. JSON
    /// serialization persists the public properties that are not tagged JsonIgnore.
    /// </summary>
    [Obsolete("No more activations.")]
    public class CActivation
    {
        #region getActivationPEN delegate
        /// <summary>
        /// Callback signature that looks up a PEN object from its guid string. The pen getter calls
        /// it and caches a non-null result.
        /// </summary>
        public delegate CPEN delegateGetActivationPEN(string sPENGuid);
        /// <summary>
        /// Kept out of JSON because it is a runtime callback. The owner must set it before pen is
        /// first read, unless a PEN has already been assigned.
        /// </summary>
        [JsonIgnore]
        public delegateGetActivationPEN getActivationPEN;
        #endregion
        /// <summary>
        /// Backing list for emailsList. It stays null until the list is first read or assigned.
        /// </summary>
        private List<string> _sEmailsList;
        /// <summary>
        /// A single slot shared by sessionToken and ssoToken, so an SSO token and a regular session
        /// token overwrite each other.
        /// </summary>
        private string _sSessionToken;
        /// <summary>
        /// Session message id, which the constructors reset to 0.
        /// </summary>
        private int _iSessionMsgId;
        /// <summary>
        /// Member list bound to this activation's guid. The guid setter keeps its actGuid in step.
        /// </summary>
        private CActivationMemberList _sessionMembers;
        //PenDirValidation
        private DateTime? _penDirCheckTimestamp;
        /// <summary>
        /// Cached PEN, filled lazily by the pen getter through getActivationPEN, or directly by
        /// SetPEN or the pen setter.
        /// </summary>
        private CPEN _oPEN;
        private EMail2CertificationLevel _certificationLevel;
        private CEncoding _encPreActivateInfo;
        private string _sGUID;
        /// <summary>
        /// Stays null until SetPENServerVersion parses a value. Until then serverVersion reports
        /// 1.0.0.0.
        /// </summary>
        private Version _penServerVersion;
        /// <summary>
        /// Parsed cache of jsonPackage. SetJsonPackageFeatures nulls it so the next read parses
        /// again.
        /// </summary>
        private PackageEx _package;
        /// <summary>
        /// Parsed cache of jsonFeatureSet, invalidated the same way by SetJsonPackageFeatures.
        /// </summary>
        private PackageFeatureList _packageFeatures;

        public List<string> emailsList
        {
            get
            {
                // The list is built lazily when nothing has been assigned: it starts with the
                // primary email if that is non-empty. For example, email "a@b" gives ["a@b"] and
                // an empty email gives []. Once built, the list does not follow later changes to
                // email.
                if (_sEmailsList == null)
                {
                    _sEmailsList = new List<string>();
                    if (!(String.IsNullOrEmpty(email)))
                        _sEmailsList.Add(email);
                }
                return _sEmailsList;
            }
            set
            {

                // Assigning null makes the next read rebuild the list from email.
                _sEmailsList = value;
            }


        }



        [JsonIgnore]
        public CActivationMemberList sessionMembers
        {
            get { return _sessionMembers; }
            set { _sessionMembers = value; }
        }

        /// <summary>
        /// Creates a disconnected activation with a fresh random guid, an empty key and an unknown
        /// certification level.
        /// </summary>
        public CActivation(String sEmail, String sPENGuid, String sPENUrl)
            : this(Guid.NewGuid().ToString(), String.Empty, sEmail, sPENGuid, sPENUrl, EMail2ActStatus.e2asDisconnected, EMail2CertificationLevel.e2Unknown)
        { }



        /// <summary>
        /// Same as the full constructor, except that it generates a new random guid.
        /// </summary>
        public CActivation(String sE2UK, String sEmail, String sPENGuid, String sPENUrl, EMail2ActStatus sStatus, EMail2CertificationLevel iCertificationLevel)
            : this(Guid.NewGuid().ToString(), sE2UK, sEmail, sPENGuid, sPENUrl, sStatus, iCertificationLevel)
        {

        }

        /// <summary>
        /// this() runs first and sets every default, then these assignments override them. ToLower
        /// throws if sE2UK or sEmail is null.
        /// </summary>
        public CActivation(string sGUID, String sE2UK, String sEmail, String sPENGuid, String sPENUrl, EMail2ActStatus eStatus, EMail2CertificationLevel iCertificationLevel)
            : this()
        {
            _sGUID = sGUID;
            e2uk = sE2UK.ToLower();
            email = sEmail.ToLower();
            status = eStatus;
            penGuid = sPENGuid;
            e2kPenUrl = sPENUrl;
            _certificationLevel = iCertificationLevel;
            _iSessionMsgId = 0;
            _penDirCheckTimestamp = null;
            // Replaces the unbound list created by the default constructor with one bound to the
            // given guid.
            _sessionMembers = new CActivationMemberList(sGUID);
        }

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets the key, email, PEN and guid strings to empty and the status to s2asNull, so later
        /// reads of those properties never see null.
        /// </summary>
        public CActivation()
        {
            e2uk = email = penGuid = e2kPenUrl = _sGUID = "";
            status = EMail2ActStatus.s2asNull;
            userServiceVersion = 0;
            _oPEN = null;
            isSSO = false;
            IDPXUrl = "";
            IDPXPattern = "";
            _sSessionToken = string.Empty;
            _iSessionMsgId = 0;
            _penDirCheckTimestamp = null;
            _sessionMembers = new CActivationMemberList();
            // These defaults remain when persisted JSON lacks the defaultSecureMode or
            // blacklistMode text, or holds text that matches no value.
            defaultSecureModeCode = EDefaultSecure.Never;
            blacklistModeCode = EBlacklistMode.SecureOnly;
            toolbarUpgradeAvailableNotified = false;
        }


        public Int32 userServiceVersion { get; set; }
        public String e2uk { get; set; }
        public String email { get; set; }
        public EMail2ActStatus status { get; set; }
        public String penGuid { get; set; }
        public String firstName { get; set; }
        public String lastName { get; set; }
        public String lastSentItemID { get; set; }

        /// <summary>
        /// Persisted as the enum's description text rather than its number. The setter maps the
        /// text back through CEnumHelper and leaves the code unchanged when nothing matches.
        /// </summary>
        public String defaultSecureMode
        {
            get { return CEnumHelper.GetEnumDescription((Enum)this.defaultSecureModeCode); }
            set
            {
                EDefaultSecure val;
                if (CEnumHelper.TryGetEnumValue<EDefaultSecure>(value, out val))
                    this.defaultSecureModeCode = val;
            }
        }

        [JsonIgnore]
        public EDefaultSecure defaultSecureModeCode { get; set; }

        /// <summary>
        /// Uses the same text-to-enum scheme as defaultSecureMode, backed by blacklistModeCode.
        /// </summary>
        public String blacklistMode
        {
            get { return CEnumHelper.GetEnumDescription((Enum)this.blacklistModeCode); }
            set
            {
                EBlacklistMode val;
                if (CEnumHelper.TryGetEnumValue<EBlacklistMode>(value, out val))
                    this.blacklistModeCode = val;
            }
        }

        [JsonIgnore]
        public EBlacklistMode blacklistModeCode { get; set; }

        public String e2kPenUrl { get; set; }

        /// <summary>
        /// Prefers the PEN's services URL and falls back to the stored e2kPenUrl only when the PEN
        /// resolves to null. Reading it throws, as pen does, when no PEN is cached and no delegate
        /// is set.
        /// </summary>
        public String penUrl
        {
            get
            {
                if (this.pen == null)
                    return this.e2kPenUrl;
                return this.pen.servicesURL;
            }
        }

        [JsonIgnore]
        public CPEN pen
        {
            // On a read with no cached PEN, calls getActivationPEN with penGuid and caches the
            // result. A null result leaves the cache empty, so the next read calls the delegate
            // again.
            get
            {
                if (_oPEN == null)
                {
                    if (getActivationPEN == null)
                        throw new Exception("Activation does not know the PEN associated to it. The getActivationService event was not captured");
                    _oPEN = getActivationPEN(penGuid);
                }
                return _oPEN;
            }
            set { _oPEN = value; }
        }

        [JsonIgnore]
        public CEncoding preActivateInfo
        {
            get { return _encPreActivateInfo; }
            set { _encPreActivateInfo = value; }
        }

        public EMail2CertificationLevel certificationLevel
        {
            get
            {
                return _certificationLevel;
            }
            set { _certificationLevel = value; }
        }

        /// <summary>
        /// Setting the guid also rebinds the member list to it, creating the list if none exists.
        /// This keeps the members tied to the same guid as the activation.
        /// </summary>
        public string guid
        {
            get { return _sGUID; }
            set
            {
                _sGUID = value;
                if (_sessionMembers == null)
                    _sessionMembers = new CActivationMemberList(_sGUID);
                else
                    _sessionMembers.actGuid = _sGUID;
            }
        }

        [JsonIgnore]
        public bool isDefault
        {
            // Always false for this type.
            get { return false; }
        }

        [JsonIgnore]
        public Version serverVersion
        {
            get { return _penServerVersion ?? new Version(1, 0, 0, 0); }
            private set { _penServerVersion = value; }
        }

        [JsonIgnore]
        public string sessionToken
        {
            // Reading this has a side effect. For a non-SSO session whose PEN directory check is
            // over an hour old, or never happened, the stored token is cleared and null is
            // returned. For example, a check 61 minutes ago gives 3660 s, which is over 3600, so
            // the token is dropped. SSO tokens are not expired here.
            get
            {
                if (!isSSO && isPenDirValidationExpired)
                    _sSessionToken = null; //reset the session when the PEN check cache time expires
                return _sSessionToken;
            }
            set { _sSessionToken = value; }
        }

        public bool isSSO { get; set; }

        public string authenticationKey { get; set; }

        [JsonIgnore]
        public bool hasAuthKey
        {
            get { return !string.IsNullOrEmpty(authenticationKey); }
        }

        /// <summary>
        /// Uses the same slot as sessionToken but applies no expiry. Writes are ignored unless
        /// isSSO is already true, so isSSO must be set before this is assigned, including during
        /// deserialization.
        /// </summary>
        public string ssoToken
        {
            get { return _sSessionToken; }
            set
            {
                if (isSSO)
                    _sSessionToken = value;
            }
        }

        public String IDPXUrl { get; set; }
        public String IDPXPattern { get; set; }

        [JsonIgnore]
        public bool hasValidSession
        {
            // Goes through sessionToken, so reading it can clear an expired non-SSO token.
            get
            {
                return !string.IsNullOrEmpty(sessionToken);
            }
        }

        [JsonIgnore]
        public int sessionMsgId
        {
            get
            {
                return _iSessionMsgId;
            }
            set { _iSessionMsgId = value; }
        }

        [JsonIgnore]
        public DateTime? penDirValidationTimestamp
        {
            get
            {
                return _penDirCheckTimestamp;
            }
            set { _penDirCheckTimestamp = value; }
        }

        /// <summary>
        /// Cleanup of credentials.
        /// </summary>
        private void ResetCredentials()
        {
            // Writes the shared slot directly, which clears an SSO token as well, since this
            // bypasses the ssoToken guard.
            this._sSessionToken = null;
            this.authenticationKey = null;
        }

        [JsonIgnore]
        public bool isPenDirValidationExpired
        {
            // Expired when no check is recorded, or when more than 3600 seconds have passed since
            // the check, measured in local time. For example, a check at 10:00:00 is still valid
            // at 11:00:00 and expired at 11:00:01.
            get { return penDirValidationTimestamp.HasValue ? ((DateTime.Now - penDirValidationTimestamp.Value).TotalSeconds > 3600) : true; }
        }

        /// <summary>
        /// This property does not need to be persisted on disk
        /// </summary>
        [JsonIgnore]
        public bool toolbarUpgradeAvailableNotified { get; set; }

        /// <summary>
        /// Raw package JSON, which is the persisted source for package.
        /// </summary>
        public string jsonPackage { get; set; }

        [JsonIgnore]
        public PackageEx package
        {
            get
            {
                // Deserializes jsonPackage on first read and caches the result. Empty JSON gives
                // null. A parse failure is logged and returns null without caching, so every later
                // read tries to parse again.
                if (this._package == null)
                {
                    if (string.IsNullOrEmpty(this.jsonPackage))
                        return null;
                    try
                    {
                        this._package = Serializer.Deserialize<PackageEx>(this.jsonPackage);
                    }
                    catch (Exception e)
                    {
                        logger.Info(e);
                        return null;
                    }
                }
                return this._package;
            }
        }

        public void SetJsonPackageFeatures(string sJsonPackage, string sJsonFeatures)
        {
            // An empty argument leaves the existing JSON and its cache untouched, so package and
            // features can be updated separately. A new value drops the matching cache so the next
            // read parses it.
            if (!String.IsNullOrEmpty(sJsonPackage))
            {
                jsonPackage = sJsonPackage;
                _package = null;
            }

            if (!String.IsNullOrEmpty(sJsonFeatures))
            {
                jsonFeatureSet = sJsonFeatures;
                _packageFeatures = null;
            }
        }



        /// <summary>
        /// Raw JSON object that maps feature keys to Feature values. It is the source for
        /// packageFeatures.
        /// </summary>
        public string jsonFeatureSet { get; set; }

        [JsonIgnore]
        [ComVisible(false)]
        public PackageFeatureList packageFeatures
        {
            get
            {
                // Unlike package, this never returns null. Empty or unparsable JSON yields an
                // empty list, which is cached, and GetFeature then supplies defaults. A JSON
                // literal null also ends in the empty list, because the list constructor throws on
                // null inside the try. A failed parse is not retried until SetJsonPackageFeatures
                // supplies new JSON.
                if (this._packageFeatures == null)
                {
                    if (string.IsNullOrEmpty(this.jsonFeatureSet))
                    {
                        logger.Info("packageFeatures.get :: Using default package features (jsonFeatureSet is empty)");
                        this._packageFeatures = new PackageFeatureList(new Dictionary<string, Feature>());
                        return this._packageFeatures;
                    }
                    try
                    {
                        var dict = Serializer.Deserialize<Dictionary<string, Feature>>(this.jsonFeatureSet);
                        this._packageFeatures = new PackageFeatureList(dict);
                    }
                    catch (Exception e)
                    {
                        logger.Info(e, "packageFeatures.get", "Using default package features");
                        this._packageFeatures = new PackageFeatureList(new Dictionary<string, Feature>());
                        return this._packageFeatures;
                    }
                }
                return this._packageFeatures;
            }
        }

        /// <summary>
        /// Converte uma string para o seu valor em EMail2CertificationLevel
        /// </summary>
        /// <param name="sCertificationLevel">String com o nível de certificação</param>
        internal void SetCertificationLevel(string sCertificationLevel)
        {
            // Compares against the enum member names exactly, with case mattering. Any other text,
            // including null, leaves the current level unchanged.
            if (sCertificationLevel == EMail2CertificationLevel.e2NotCertified.ToString())
            {
                _certificationLevel = EMail2CertificationLevel.e2NotCertified;
                return;
            }
            if (sCertificationLevel == EMail2CertificationLevel.e2Unknown.ToString())
            {
                _certificationLevel = EMail2CertificationLevel.e2Unknown;
                return;
            }
            if (sCertificationLevel == EMail2CertificationLevel.e2Certified.ToString())
                _certificationLevel = EMail2CertificationLevel.e2Certified;
        }

        internal void SetSSOSession(string token, string authKey, string ssoIdpxUrl, string ssoPattern)
        {
            // isSSO is set first, so the token stored next is treated as an SSO session and does
            // not expire. authKey is kept only when it is non-empty.
            isSSO = true;
            IDPXUrl = ssoIdpxUrl;
            IDPXPattern = ssoPattern;
            SetSessionToken(token, authKey);
        }

        /// <summary>
        /// Clears the session token that is used within the activation
        /// </summary>
        /// <returns>TRUE when all tokens are correctly removed from within the activation</returns>
        internal bool ClearSessionToken()
        {
            // Clears the shared slot, which removes an SSO token as well. The method always
            // returns true.
            this._sSessionToken = null;
            return true;
        }

        internal void SetSessionToken(string token, string authKey = null)
        {
            // Goes through the sessionToken setter, which stores any value, including null. An
            // empty authKey keeps the previous key instead of clearing it.
            sessionToken = token;
            if (!String.IsNullOrEmpty(authKey))
                this.authenticationKey = authKey;
        }

        public static String ActStatusToString(EMail2ActStatus e2ActStatus)
        {
            // Maps a status to its two-letter code. s2asNull, and any value other than the three
            // shown, gives an empty string.
            if (e2ActStatus == EMail2ActStatus.e2asAllowed)
                return "SA";
            else
                if (e2ActStatus == EMail2ActStatus.e2asBlocked)
                    return "SB";
                else
                    if (e2ActStatus == EMail2ActStatus.e2asDisconnected)
                        return "SD";
                    else
                        return "";
        }

        /// <summary>
        /// Performs the reverse mapping. It accepts the exact, case-sensitive codes SA, SB and SD;
        /// any other text, including empty, gives s2asNull. Passing each of the four shown statuses
        /// through both overloads therefore returns the same status.
        /// </summary>
        public static EMail2ActStatus ActStatusToString(String sActStatus)
        {
            if (sActStatus == "SA")
                return EMail2ActStatus.e2asAllowed;
            else
                if (sActStatus == "SB")
                    return EMail2ActStatus.e2asBlocked;
                else
                    if (sActStatus == "SD")
                        return EMail2ActStatus.e2asDisconnected;
                    else
                        return EMail2ActStatus.s2asNull;
        }

        public void CopyFrom(CActivation actFrom)
        {
            // Copies the fields but keeps this activation's own guid.
            CopyFrom(actFrom, false);
        }

        public void CopyFrom(CActivation actFrom, Boolean bCopyGuid)
        {
            // Copies profile and status fields only, not session tokens, URLs, package data or the
            // member list. Afterwards emailsList refers to the same list object as actFrom's,
            // which is built first if it was unset. Reading actFrom.pen may call its delegate or
            // throw.
            firstName = actFrom.firstName;
            lastName = actFrom.lastName;
            certificationLevel = actFrom.certificationLevel;
            e2uk = actFrom.e2uk;
            email = actFrom.email;
            emailsList = actFrom.emailsList;
            pen = actFrom.pen;
            preActivateInfo = actFrom.preActivateInfo;
            status = actFrom.status;
            // The guid setter also rebinds sessionMembers to the copied guid.
            if (bCopyGuid)
                guid = actFrom.guid;
        }

        /// <summary>
        /// Computed, but not tagged JsonIgnore, so it is written to JSON. It equals
        /// GetCaption(true).
        /// </summary>
        public String caption { get { return GetCaption(); } }
        public string EntryId { get; set; }

        public String GetCaption()
        {
            return GetCaption(true);
        }

        public String GetCaption(bool bUseEmailAddress)
        {
            // Picks a platform name in this order. Null pen gives the unknown-platform text. A
            // dummy PEN gives the unknown-name text followed by the URL in parentheses. Otherwise
            // penName is used unless it is empty or starts with "unknown" in any case, and then
            // the profile's penName. If none of these applies, the bare unknown-name text is
            // returned with no email or status suffix.
            String caption = string.Empty;

            if (pen == null)
                caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.UnknownPlatform];
            else
                if (pen.isDummy)
                    caption = String.Format(torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.UnknownPlatformName] + " ({0})", penUrl);
                else
                    if (!String.IsNullOrEmpty(pen.penName) && !pen.penName.ToLower().StartsWith("unknown"))
                        caption = pen.penName;
                    else
                        if ((pen.penProfile != null) && !String.IsNullOrEmpty(pen.penProfile.penName))
                            caption = pen.penProfile.penName;
                        else
                            return torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Errors.UnknownPlatformName];

            String strCaption = caption;

            // Adds suffixes: the email in brackets when requested, then a status marker. For
            // example, name "Net1", email "a@b" and a blocked status give "Net1 [a@b] (<blocked
            // text>)". A disconnected status uses the same text with an asterisk in front.
            if (bUseEmailAddress)
                strCaption += " [" + this.email + "]";

            if (status == EMail2ActStatus.e2asBlocked)
                strCaption += " (" + torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Blocked] + ")";
            else if (status == EMail2ActStatus.e2asDisconnected)
                strCaption += " (*" + torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.Blocked] + ")";
            return strCaption;
        }

        public void SetPEN(CPEN oPEN)
        {
            // Sets the cache directly, the same as the pen setter. Passing null makes the next pen
            // read call the delegate again.
            _oPEN = oPEN;
        }

        /// <summary>
        /// Atualização da lista de membros
        /// </summary>
        /// <param name="msgFrom">remetente do email</param>
        /// <param name="msgRecipients">lista de recipientes do email</param>
        internal void UpdateSessionMembers(CMember msgFrom, Dictionary<string, CRecipientInfo> msgRecipients)
        {
            // Adds the sender and each recipient to the session list when the address is not yet
            // known. For a known address, stored info is used only when the stored entry is real
            // and the message's entry is a dummy. The sender is updated in place through
            // UpdateInfo, while a recipient's memberInfo is replaced by the stored object. A null
            // msgFrom throws here.
            if (!this._sessionMembers.Exists(msgFrom.email))
                this._sessionMembers.AddMemberInfo(msgFrom);
            else //merge info
            {

                CMember oMemberInfo = this._sessionMembers.GetMemberInfo(msgFrom.email);
                if ((!oMemberInfo.isDummy) && (msgFrom.isDummy))
                    msgFrom.UpdateInfo(oMemberInfo);
            }
            foreach (var msgRecipientInfo in msgRecipients)
            {
                if (!this._sessionMembers.Exists(msgRecipientInfo.Value.email))
                    this._sessionMembers.AddMemberInfo(msgRecipientInfo.Value.memberInfo);
                else //merge info
                {
                    CMember oMemberInfo = this._sessionMembers.GetMemberInfo(msgRecipientInfo.Value.email);
                    if ((!oMemberInfo.isDummy) && (msgRecipientInfo.Value.memberInfo.isDummy))
                        msgRecipientInfo.Value.memberInfo = oMemberInfo;
                }
            }
        }



        internal void UpdateMembersFromSessionList(CMember msgFrom, Dictionary<string, CRecipientInfo> msgRecipients)
        {
            // Unlike UpdateSessionMembers, adds nothing to the list. It fills the sender from its
            // stored entry and replaces dummy recipient entries with stored ones. A null sender is
            // logged and ignored, but a null msgRecipients throws in the loop.
            if (msgFrom == null)
            {
                logger.Warn("UpdateMembersFromSessionList called with null msgFrom argument. Exiting without doing anything.");
                return;
            }
            msgFrom.UpdateInfo(this._sessionMembers.GetMemberInfo(msgFrom.email));
            foreach (var msgRecipientInfo in msgRecipients)
            {
                if (msgRecipientInfo.Value.memberInfo.isDummy)
                    msgRecipientInfo.Value.memberInfo = this._sessionMembers.GetMemberInfo(msgRecipientInfo.Value.email);
            }
        }

        internal void SetPENServerVersion(string serverVersion)
        {
            // Empty or unparsable text leaves the current version as it was. Version.TryParse
            // needs two to four numeric parts, so "5.2" parses and "5" does not.
            if (String.IsNullOrEmpty(serverVersion))
                return;
            Version parsedVersion;
            if (Version.TryParse(serverVersion, out parsedVersion))
                this.serverVersion = parsedVersion;
        }

        /// <summary>
        /// Dictionary of features keyed by name, whose accessors fall back to built-in defaults. It
        /// is hidden from COM.
        /// </summary>
        [ComVisible(false)]
        public class PackageFeatureList : Dictionary<string, Feature>
        {
            /// <summary>
            /// Copies the given entries. Null data throws, and packageFeatures catches that
            /// exception.
            /// </summary>
            public PackageFeatureList(IDictionary<string, Feature> data) : base(data) { }

            /// <summary>
            /// GetDefaultFeature has no default for allowTracking, so this returns null when the
            /// package lacks the key.
            /// </summary>
            public Feature allowTracking { get { return this.GetFeature("allowTracking"); } }

            /// <summary>
            /// Access help system
            /// </summary>
            public Feature helpItem1 { get { return this.GetFeature("helpItem1"); } }

            /// <summary>
            /// What's new in this release
            /// </summary>
            public Feature helpItem2 { get { return this.GetFeature("helpItem2"); } }

            /// <summary>
            /// When absent from the package, this resolves to a hidden default item.
            /// </summary>
            public Feature helpItem3 { get { return this.GetFeature("helpItem3"); } }

            public Feature helpItem4 { get { return this.GetFeature("helpItem4"); } }

            public Feature helpItem5 { get { return this.GetFeature("helpItem5"); } }

            /// <summary>
            /// Write an email to the administrator
            /// </summary>
            public Feature helpItem6ContactAdmin { get { return this.GetFeature("helpItem6ContactAdmin"); } }

            /// <summary>
            /// Policies
            /// </summary>
            public Feature helpItem7Policies { get { return this.GetFeature("helpItem7Policies"); } }

            /// <summary>
            /// About
            /// </summary>
            public Feature helpItem8About { get { return this.GetFeature("helpItem8About"); } }

            public Feature GetFeature(string sFeatureKey)
            {
                // Looks the key up with the dictionary's comparer. If it is absent, the default
                // matched ignoring case is added under the key as given, so later reads return the
                // same object.
                Feature f;
                if (!this.TryGetValue(sFeatureKey, out f))
                {
                    f = GetDefaultFeature(sFeatureKey);
                    if (f != null)
                        this.Add(sFeatureKey, f);
                }

                // helpItem8About is then forced on, with an internal link and localized text. This
                // is written onto the stored Feature object itself, so it overrides whatever the
                // package sent.
                if ((f != null) && sFeatureKey.Equals("helpItem8About", StringComparison.InvariantCultureIgnoreCase))
                {
                    f.uiAttributes.extLink = "internal";
                    f.uiAttributes.customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.About];
                    f.value = true; //always visible
                }
                return f;
            }

            public static Feature GetDefaultFeature(string sFeatureKey)
            {
                // Builds a new Feature on each call for the eight helpItem keys, matched ignoring
                // case. Any other key, such as allowTracking, gives null, and a null key throws.
                // Items 1, 2, 6, 7 and 8 default to visible with localized text; items 3 to 5
                // default to hidden with no text. Items 6 and 8 use the internal link marker,
                // items 1 and 2 use external links, and item 7 has no link.
                Feature f = null;
                if (sFeatureKey.Equals("helpItem1", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem1",
                        type = "1",
                        value = true,
                        uiAttributes = new FeatureAttributes
                        {
                            customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.OnlineHelp],
                            extLink = "http://help.vendor.example/",
                            visible = true
                        }
                    };

                }
                else if (sFeatureKey.Equals("helpItem2", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem2",
                        type = "1",
                        value = true,
                        uiAttributes = new FeatureAttributes
                        {
                            customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.WhatsNew],
                            extLink = "http://help.vendor.example/?page_id=650",
                            visible = true
                        }
                    };
                }
                else if (sFeatureKey.Equals("helpItem3", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem3",
                        type = "1",
                        value = false, //hidden by default
                        uiAttributes = new FeatureAttributes
                        {
                            visible = false
                        }
                    };
                }
                else if (sFeatureKey.Equals("helpItem4", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem4",
                        type = "1",
                        value = false,
                        uiAttributes = new FeatureAttributes
                        {
                            visible = false
                        }
                    };
                }
                else if (sFeatureKey.Equals("helpItem5", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem5",
                        type = "1",
                        value = false, //hidden by default
                        uiAttributes = new FeatureAttributes
                        {
                            visible = false
                        }
                    };
                }
                else if (sFeatureKey.Equals("helpItem6ContactAdmin", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem6ContactAdmin",
                        type = "1",
                        value = true, //always visible
                        uiAttributes = new FeatureAttributes
                        {
                            customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ContactSupport.ContactAdministrator],
                            visible = true,
                            extLink = "internal"
                        }
                    };


                }
                else if (sFeatureKey.Equals("helpItem7Policies", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem7Policies",
                        type = "1",
                        value = true,
                        uiAttributes = new FeatureAttributes
                        {
                            customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.Policies],
                            visible = true
                        }
                    };
                }
                else if (sFeatureKey.Equals("helpItem8About", StringComparison.InvariantCultureIgnoreCase))
                {
                    f = new Feature
                    {
                        key = "helpItem8About",
                        type = "1",
                        value = true, //always visible
                        uiAttributes = new FeatureAttributes
                        {
                            customText = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.About],
                            visible = true,
                            extLink = "internal"
                        }
                    };
                }
                return f;
            }
        }
    }
}
