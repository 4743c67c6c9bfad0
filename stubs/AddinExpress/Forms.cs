// Stand-in for Add-in Express's forms (ADXForm in AddinExpress.Extensions, ADXOlForm in
// AddinExpress.OL; not served): WinForms forms that Add-in Express embeds in Outlook's explorer
// and inspector windows. The in-memory Outlook has no windows to embed into, so the forms manager
// (FormsManager.cs) shows each form as a top-level WinForms window of its own; the Outlook window
// a form belongs to is in ExplorerObj or InspectorObj, and CurrentOutlookWindowHandle is zero.
using System;
using System.Windows.Forms;

namespace AddinExpress.Extensions
{
    public class ADXForm : Form
    {
        /// <summary>True while the form is shown in its Outlook window.</summary>
        public bool Active { get; internal set; }
    }
}

namespace AddinExpress.OL
{
    using AddinExpress.Extensions;

    public class ADXOlForm : ADXForm
    {
        public delegate void BeforeFormShow_EventHandler();

        public delegate void AfterFormShow_EventHandler();

        public delegate void SelectionChange_EventHandler();

        public delegate void BeforeInspectorSubpaneClose_EventHandler();

        public delegate void ADXAfterFormHideEventHandler(object sender, ADXAfterFormHideEventArgs e);

        public delegate void ADXInspectorActivateEventHandler(object sender, ADXInspectorActivateEventArgs args);

        public delegate void ADXFolderSwitchEventHandler(object sender, ADXFolderSwitchEventArgs args);

        public delegate void ADXPostMessageReceivedEventHandler(object sender, ADXPostMessageReceivedEventArgs e);

        public class ADXAfterFormHideEventArgs : EventArgs
        {
        }

        public class ADXInspectorActivateEventArgs : EventArgs
        {
        }

        public class ADXFolderSwitchEventArgs : EventArgs
        {
        }

        public class ADXPostMessageReceivedEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The form is being shown, when it is made. The stand-in makes the form visible first, so a
        /// handler that hides it keeps it hidden.
        /// </summary>
        public event BeforeFormShow_EventHandler ADXBeforeFormShow;

        public event AfterFormShow_EventHandler ADXAfterFormShow;

        /// <summary>The selection of the form's explorer changed.</summary>
        public event SelectionChange_EventHandler ADXSelectionChange;

        /// <summary>The form was hidden (its inspector or explorer closed).</summary>
        public event ADXAfterFormHideEventHandler ADXAfterFormHide;

        /// <summary>The form's inspector was activated.</summary>
        public event ADXInspectorActivateEventHandler ADXInspectorActivate;

        /// <summary>The form's explorer shows another folder; the in-memory Outlook's explorers keep theirs, so it is never raised.</summary>
        public event ADXFolderSwitchEventHandler ADXFolderSwitch;

        /// <summary>Raised for a message posted to the form; the add-in posts none, so it is never raised.</summary>
        public event ADXPostMessageReceivedEventHandler ADXPostMessageReceived;

        /// <summary>The form's inspector is about to close.</summary>
        public event BeforeInspectorSubpaneClose_EventHandler ADXBeforeInspectorSubpaneClose;

        /// <summary>The Outlook explorer the form belongs to, or null.</summary>
        public object ExplorerObj { get; internal set; }

        /// <summary>The Outlook inspector the form belongs to, or null.</summary>
        public object InspectorObj { get; internal set; }

        /// <summary>The folder shown in the form's explorer, or the folder of its inspector's item.</summary>
        public object FolderObj { get; internal set; }

        /// <summary>The handle of the Outlook window hosting the form; the in-memory Outlook's windows have none (zero).</summary>
        public IntPtr CurrentOutlookWindowHandle => IntPtr.Zero;

        /// <summary>Whether Add-in Express draws its header above the form; the stand-in draws none.</summary>
        public bool EnableHeader { get; set; } = true;

        /// <summary>The forms collection item that made the form.</summary>
        internal ADXOlFormsCollectionItem Item { get; set; }

        internal void RaiseBeforeFormShow() => ADXBeforeFormShow?.Invoke();

        internal void RaiseAfterFormShow() => ADXAfterFormShow?.Invoke();

        internal void RaiseSelectionChange() => ADXSelectionChange?.Invoke();

        internal void RaiseAfterFormHide() => ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());

        internal void RaiseInspectorActivate() => ADXInspectorActivate?.Invoke(this, new ADXInspectorActivateEventArgs());

        internal void RaiseBeforeInspectorSubpaneClose() => ADXBeforeInspectorSubpaneClose?.Invoke();
    }
}
