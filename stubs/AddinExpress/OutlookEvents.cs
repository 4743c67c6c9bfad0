// Stand-in for Add-in Express's Outlook event components (AddinExpress.MSO; not served):
// ADXOutlookAppEvents, which passes on the events of Outlook's Application, explorers and
// inspectors, and ADXOutlookItemsEvents, which passes on the events of one folder's items. Only
// the events and members the add-in uses. ADXOutlookAppEvents is bound to the Outlook of the
// module it belongs to when ADXHost.Connect connects the module (OutlookConnection.cs); its events
// come on the module's UI thread.
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlContextMenu_EventHandler(object sender, object commandBar, object target);

    public delegate void ADXOlExplorerInlineResponse_EventHandler(object sender, object itemObject, object explorerObject);

    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item, bool cancel)
        {
            Item = item;
            Cancel = cancel;
        }

        /// <summary>The item being sent.</summary>
        public object Item { get; }

        /// <summary>Set to true to stop Outlook from sending the item.</summary>
        public bool Cancel { get; set; }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>An item is about to be sent (Application.ItemSend); Cancel stops it.</summary>
        public event ADXOlItemSend_EventHandler ItemSend;

        /// <summary>Outlook quits (Application.Quit).</summary>
        public event EventHandler Quit;

        /// <summary>An inspector closed; folderName is the name of its item's folder.</summary>
        public event ADXOlInspector_EventHandler InspectorClose;

        /// <summary>An explorer shows another folder; the in-memory Outlook's explorers keep theirs, so it is never raised.</summary>
        public event ADXOlExplorer_EventHandler ExplorerFolderSwitch;

        /// <summary>The context menu of the explorer's selected items opens; the in-memory Outlook shows no menu, so it is never raised.</summary>
        public event ADXOlContextMenu_EventHandler ItemContextMenuDisplay;

        /// <summary>A reply starts in an explorer's reading pane; the in-memory Outlook starts none, so it is never raised.</summary>
        public event ADXOlExplorerInlineResponse_EventHandler ExplorerInlineResponseEx;

        /// <summary>The reply in an explorer's reading pane closed; never raised, as none starts.</summary>
        public event ADXOlExplorer_EventHandler ExplorerInlineResponseCloseEx;

        internal bool RaiseItemSend(object item, bool cancel)
        {
            var args = new ADXOlItemSendEventArgs(item, cancel);
            ItemSend?.Invoke(this, args);
            return args.Cancel;
        }

        internal void RaiseQuit() => Quit?.Invoke(this, EventArgs.Empty);

        internal void RaiseInspectorClose(object inspector, string folderName) => InspectorClose?.Invoke(this, inspector, folderName);

    }

    /// <summary>
    /// Passes on the item events of one Outlook folder to overridable methods: ProcessItemAdd,
    /// ProcessItemChange and ProcessItemRemove, on the module's UI thread. The in-memory Outlook
    /// raises no folder-move or item-move events, so ProcessBeforeFolderMove and
    /// ProcessBeforeItemMove are never called.
    /// </summary>
    public class ADXOutlookItemsEvents : IDisposable
    {
        private readonly ADXAddinModule module;
        private Items items;

        public ADXOutlookItemsEvents(ADXAddinModule module)
        {
            this.module = module ?? throw new ArgumentNullException(nameof(module));
        }

        public bool IsConnected => items != null;

        /// <summary>
        /// Starts passing on the item events of the folder (a MAPIFolder), after ending any
        /// earlier connection. The second argument (whether the events object releases the COM
        /// folder) means nothing for the in-memory Outlook's plain objects.
        /// </summary>
        public void ConnectTo(object folder, bool eventClassReleasesComObject)
        {
            if (!(folder is MAPIFolder mapiFolder))
            {
                throw new ArgumentException("ConnectTo needs an Outlook folder (MAPIFolder).", nameof(folder));
            }
            RemoveConnection();
            items = mapiFolder.Items;
            items.ItemAdd += OnItemAdd;
            items.ItemChange += OnItemChange;
            items.ItemRemove += OnItemRemove;
        }

        public void RemoveConnection()
        {
            if (items == null)
            {
                return;
            }
            items.ItemAdd -= OnItemAdd;
            items.ItemChange -= OnItemChange;
            items.ItemRemove -= OnItemRemove;
            items = null;
        }

        public virtual void ProcessItemAdd(object item)
        {
        }

        public virtual void ProcessItemChange(object item)
        {
        }

        public virtual void ProcessItemRemove()
        {
        }

        public virtual void ProcessBeforeFolderMove(object moveTo, ADXCancelEventArgs e)
        {
        }

        public virtual void ProcessBeforeItemMove(object item, object moveTo, ADXCancelEventArgs e)
        {
        }

        private void OnItemAdd(object item) => module.OnUiThread(() => module.Run(() => ProcessItemAdd(item)));

        private void OnItemChange(object item) => module.OnUiThread(() => module.Run(() => ProcessItemChange(item)));

        private void OnItemRemove() => module.OnUiThread(() => module.Run(ProcessItemRemove));

        public void Dispose()
        {
            RemoveConnection();
        }
    }
}
