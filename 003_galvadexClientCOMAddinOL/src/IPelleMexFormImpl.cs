/*
 * Declares what a hosted pane control must provide, and extends IPelleMexForm, so every
 * implementer also applies the details width. Callers read the shown message, listen for its
 * change and refresh events, set the pane mode and folder source, and drive set-up, selection,
 * inline-response and clean-up work through the methods. Several of these methods take a
 * CancellationToken from the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// What olfrmExplorerDS and olfrmInspectorDS ask of the control they host (WpfPelleMexControl):
    /// the message shown, its set-up for reading or composing, selection changes and inline
    /// responses.
    /// </summary>
    public interface IPelleMexFormImpl : IPelleMexForm
    {
        SecureMessageViewModel Message { get; }

        event EventHandler<EventArgs> MessageChanged;

        event EventHandler AfterRefresh;

        olfrmExplorerDS.ExplorerPaneMode Mode { get; set; }

        int explorerID { get; set; }

        string inlineResponseDraftId { get; }

        /// <summary>
        /// Write-only: callers hand over a delegate that produces the folder, not a folder value.
        /// </summary>
        Func<object> GetFolderFunc { set; }

        /// <summary>
        /// C# fills the three Caller parameters at each call site with the calling member, file and
        /// line, so callers pass only the item.
        /// </summary>
        void SetCurrentItem(MailItem item, [CallerMemberName] string memberName = "",
                            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        /// <summary>
        /// preCreateMsgId defaults to -1 when the caller passes none.
        /// </summary>
        void ConfigureDS(_MailItem mailItem, SecureMessageViewModel message, Action<_MailItem> retryAction, CE2mItem e2mItem, EInspectorAction eAction, CancellationToken token, int preCreateMsgId = -1);

        void ConfigureDSasE1M();

        void CompleteConfigEditingPane();

        void SelectionChanging();

        void ContinueSelectionChange(_MailItem mailItem, CancellationToken token);

        void RefreshSelectedItem(int iInterval);

        void AdxBeforeFormShow();

        void AdxAfterFormShow();

        void DoInlineResponse(MailItem e1mItem, CancellationToken token);

        void DoInlineDraft(_MailItem e1mItem, CancellationToken token);

        void DoCloseInlineResponse();

        void CleanUpDS();

        void OnSizeChanged();

        void DisposeResources(bool disposing);
    }
}
