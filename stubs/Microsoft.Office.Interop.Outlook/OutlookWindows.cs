// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the windows of the
// in-memory Outlook. An explorer shows a folder and a selection of its items; an inspector shows
// one item. The host drives them (Activate, Select, Display) and they raise Outlook's events:
// Activate and SelectionChange on the explorer, Activate and Close on the inspector, NewInspector
// on the Inspectors collection. An explorer keeps its folder and shows the reading pane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The selected items of an explorer at the moment it was asked for, 1-based.</summary>
    public class OutlookSelection : Selection
    {
        private readonly List<object> items;

        internal OutlookSelection(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public object this[object Index]
        {
            get
            {
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > items.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return items[position - 1];
            }
        }
    }

    /// <summary>A main window: the current folder, the selected items, the reading pane.</summary>
    public class OutlookExplorer : Explorer
    {
        private readonly OutlookApplication application;
        private readonly List<OutlookMailItem> selected = new List<OutlookMailItem>();
        private readonly OutlookFolder currentFolder;
        private ExplorerEvents_10_ActivateEventHandler activate;

        internal OutlookExplorer(OutlookApplication application, OutlookFolder folder)
        {
            this.application = application;
            currentFolder = folder;
            Left = 0;
            Top = 0;
            Width = 1280;
            Height = 800;
            WindowState = OlWindowState.olNormalWindow;
        }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate
        {
            add { activate += value; }
            remove { activate -= value; }
        }

        /// <summary>The explorer shows another folder; it keeps its folder, so this is never raised.</summary>
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        /// <summary>The reply being written in the reading pane: null, as none is written there.</summary>
        public object ActiveInlineResponse { get; }

        public MAPIFolder CurrentFolder
        {
            get { return currentFolder; }
        }

        public int Height { get; set; }

        public int Left { get; set; }

        public Selection Selection
        {
            get { return new OutlookSelection(selected); }
        }

        public NameSpace Session
        {
            get { return application.Session; }
        }

        public int Top { get; set; }

        public int Width { get; set; }

        public OlWindowState WindowState { get; set; }

        public bool IsPaneVisible(OlPane Pane)
        {
            return Pane == OlPane.olPreview;
        }

        /// <summary>Makes this the active window and raises Activate.</summary>
        public void Activate()
        {
            application.SetActiveWindow(this);
            var handler = activate;
            if (handler != null)
                handler();
        }

        /// <summary>Selects items of the current folder (none clears the selection) and raises SelectionChange.</summary>
        public void Select(params MailItem[] items)
        {
            var list = items.Cast<OutlookMailItem>().ToList();
            var stranger = list.FirstOrDefault(i => i.Folder != currentFolder);
            if (stranger != null)
                throw new ArgumentException("\"" + stranger.Subject + "\" is not in the explorer's folder " + currentFolder.FolderPath + ".");
            selected.Clear();
            selected.AddRange(list);
            RaiseSelectionChange();
        }

        internal void Deselect(OutlookMailItem item)
        {
            if (selected.Remove(item))
                RaiseSelectionChange();
        }

        private void RaiseSelectionChange()
        {
            var handler = SelectionChange;
            if (handler != null)
                handler();
        }
    }

    /// <summary>The open explorers.</summary>
    public class OutlookExplorers : Explorers
    {
        internal readonly List<OutlookExplorer> List = new List<OutlookExplorer>();

        public int Count
        {
            get { return List.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    /// <summary>The window of one item. Display shows it; closing it raises Close.</summary>
    public class OutlookInspector : Inspector
    {
        private readonly OutlookApplication application;
        private InspectorEvents_10_ActivateEventHandler activate;
        private InspectorEvents_10_CloseEventHandler close;

        internal OutlookInspector(OutlookApplication application, OutlookMailItem item)
        {
            this.application = application;
            Item = item;
            WindowState = OlWindowState.olNormalWindow;
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { activate += value; }
            remove { activate -= value; }
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public object CurrentItem
        {
            get { return Item; }
        }

        public OlWindowState WindowState { get; set; }

        /// <summary>Whether the window shows (it is then among the application's Inspectors).</summary>
        public bool Visible { get; private set; }

        internal OutlookMailItem Item { get; private set; }

        /// <summary>Closes the item (its Close event may cancel), saving or discarding it.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            Item.Close(SaveMode);
        }

        /// <summary>Shows the window (NewInspector fires the first time) and activates it.</summary>
        public void Display()
        {
            if (!Visible)
            {
                Visible = true;
                application.InspectorOpened(this);
            }
            Activate();
        }

        /// <summary>Makes this the active window and raises Activate.</summary>
        public void Activate()
        {
            application.SetActiveWindow(this);
            var handler = activate;
            if (handler != null)
                handler();
        }

        /// <summary>The window goes away: Close fires and it leaves the Inspectors.</summary>
        internal void CloseWindow()
        {
            Item.InspectorClosed(this);
            if (!Visible)
                return;
            Visible = false;
            var handler = close;
            if (handler != null)
                handler();
            application.InspectorClosed(this);
        }
    }

    /// <summary>The open inspectors; NewInspector fires when one opens.</summary>
    public class OutlookInspectors : Inspectors
    {
        internal readonly List<OutlookInspector> List = new List<OutlookInspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }

        internal void Add(OutlookInspector inspector)
        {
            List.Add(inspector);
            var handler = NewInspector;
            if (handler != null)
                handler(inspector);
        }
    }
}
