/*
 * Enums the toolbar UI shares for the pane's state, eyes-only status, registration steps and the
 * Outlook window a pane sits in. No member has an explicit value, so each member's number is its
 * position counting from zero. Reordering or inserting members changes those numbers for any code
 * that stores or compares them as integers.
 */
namespace torvelia.Client.ToolbarUi
{
    /// <summary>What the secure pane of a mail shows.</summary>
    public enum PelleMexState
    {
        /// <summary>
        /// As the first member, None is what an unset PelleMexState field holds.
        /// </summary>
        None,
        Undefined,
        Hidden,
        EditingMaximized,
        EditingMinimized,
        ReadingMaximized,
        ReadingMinimized,
        ErrorMaximized,
        ErrorHidden,
        Minimized,
        Disabled,
        Draft,
        DraftUnsecure,
        Basic,
        NonSecure,
        Secure,
        AuthRequired,
        Unchecked,
        View,
        Open,
        OpenEdit,
        ConfigEdit,
        Received,
        SentSafe,
        SweepingUpload,
        Processing,
        MessageRetrieved,
        FyeoFailure,
        CheckUpdates,
        CiscoDlp,
        MsForefront,
        Production,
        Obsolete,
        Old
    }

    /// <summary>Where an eyes-only message stands.</summary>
    public enum FyeoStatus
    {
        /// <summary>
        /// As the first member, NotRequired is what an unset FyeoStatus field holds.
        /// </summary>
        NotRequired,
        Ok,
        Disabled,
        FYEO,
        InFyeo,
        NotChosen,
        FyeoMessageConfident,
        FyeoMessageConfidential,
        RestrictedConfidential,
        RestrictedOnly
    }

    /// <summary>The step of registering or activating an account.</summary>
    public enum RegistrationState
    {
        /// <summary>
        /// As the first member, ShowRegistration is what an unset RegistrationState field holds.
        /// </summary>
        ShowRegistration,
        FullRegistration,
        ActivateWithEmailPassword,
        ActivateWithPassword,
        PendingRegistration,
        RegisterEmailConfirm,
        Activating,
        Registering,
        QuickStart
    }

    /// <summary>The Outlook window a pane sits in.</summary>
    public enum PelleMexParentType
    {
        Explorer,
        Inspector
    }
}
