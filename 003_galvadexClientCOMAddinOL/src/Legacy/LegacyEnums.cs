namespace galvadex.Client.COMAddin.OL.Legacy
{
    /// <summary>
    /// The buttons of a legacy message box; ToolbarMessage maps each kind to its buttons and to
    /// the DialogResult of each choice.
    /// </summary>
    public enum EMail2MsgBoxType
    {
        e2mOK,
        e2mOKCancel,
        e2mYesNo,
        e2mSendCancel,
        e2mAllowIMAPCancel,
        e2mContactSupportCancel,
        e2mContactPenAdminCancel,
        e2mDefaultE2mConfirmation,
        e2mDefaultE2mAlways,
        e2mDismissReportError
    }

    /// <summary>The Outlook action started on a received secure message.</summary>
    public enum EMail2MsgType
    {
        compose,
        reply,
        replyAll,
        forward
    }

    /// <summary>
    /// What an Outlook window does with its item. None is the same value as iaUnknown: both mean
    /// that no action was chosen and the action is derived from the item.
    /// </summary>
    public enum EInspectorAction
    {
        iaUnknown,
        None = iaUnknown,
        iaReadMail,
        iaNewMail,
        iaNewE2M,
        iaReplayMail,
        iaReplyAllMail,
        iaForwardMail,
        iaOutbox
    }

    /// <summary>
    /// The status of a legacy activation. The service's codes SA, SB and SD map to e2asAllowed,
    /// e2asBlocked and e2asDisconnected (CActivation.ActStatusToString); s2asNull is the status of
    /// an activation the service has not reported on.
    /// </summary>
    public enum EMail2ActStatus
    {
        s2asNull,
        e2asAllowed,
        e2asBlocked,
        e2asDisconnected,
        e2asPendingRegistration,
        allAvailable
    }

    /// <summary>
    /// The body format of a legacy message. The description is the text stored in message
    /// details ("str-format"); mfHtml is 0, which COlUIHandler.UpdateHiddenMsgInfo relies on.
    /// </summary>
    public enum EMail2Format
    {
        [System.ComponentModel.Description("html")]
        mfHtml = 0,
        [System.ComponentModel.Description("text")]
        mfText = 1
    }

    /// <summary>
    /// Where a received secure message stands; the two-letter code of each status
    /// (CEnumHelper.RetrievalStatusToString) leads the text of its E2K signature.
    /// </summary>
    public enum Ee2mRetrievalStatus
    {
        rsUnknown,
        rsAvailable,
        rsNotRetrieved,
        rsRetrieved,
        rsHidden,
        rsPelleMex
    }

    /// <summary>
    /// Activation states of the e2m model, kept as the EMail2ActStatus they stand for, since the
    /// code compares them with CActivation.status.
    /// </summary>
    public static class Ee2mActivationStatus
    {
        /// <summary>An activation open for use: allowed by its service.</summary>
        public const EMail2ActStatus asOpened = EMail2ActStatus.e2asAllowed;
    }

    /// <summary>The kind of an Outlook account.</summary>
    public enum EOlAccountType
    {
        EX,
        IMAP,
        HTTP,
        GSYNC
    }

    /// <summary>The server product behind an Outlook account, where it matters.</summary>
    public enum EOlAccountSubType
    {
        NONE,
        KERIO,
        ZIMBRA
    }

    /// <summary>
    /// Whether an Outlook account's address is confirmed. Pending and PendingExchange accounts
    /// wait for a confirmation of their address (GetPendingAccountHash names them).
    /// </summary>
    public enum EOlAccountStatus
    {
        Pending,
        PendingExchange,
        Authorized,
        AutoConfirmed
    }
}
