// Part of the Add-in Express stand-in (not served): the glue between a connected module and the
// in-memory Outlook of stubs/Microsoft.Office.Interop.Outlook. It listens to Outlook's events
// (Application ItemSend and Quit, Inspectors NewInspector, each explorer's SelectionChange, each
// inspector's Activate and Close) and passes them on, on the module's UI
// thread, to the module's ADXOutlookAppEvents components and forms managers, in that order. The
// in-memory Outlook raises no event when an explorer opens or closes; the explorers open when the
// module connects are the ones watched.
using System;
using System.Collections.Generic;
using System.Linq;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Subscribes to Outlook's ItemSend, Quit and NewInspector when constructed. SyncExplorers and
    /// OpenInspector then hook each explorer's SelectionChange and each inspector's Activate and
    /// Close, keeping one unsubscribe action per window in the two dictionaries so that an
    /// inspector's Close, or Dispose, can detach them. LoadRibbon builds and raises each ribbon id
    /// through OnRibbonBeforeLoad and OnRibbonLoaded at most once, when the first window that shows
    /// it is watched.
    /// </summary>
    internal sealed class OutlookConnection : IDisposable
    {
        private readonly ADXAddinModule module;
        private readonly Application application;
        private readonly Dictionary<Explorer, Action> explorers = new Dictionary<Explorer, Action>();
        private readonly Dictionary<Inspector, Action> inspectors = new Dictionary<Inspector, Action>();
        private readonly HashSet<string> loadedRibbons = new HashSet<string>();

        internal OutlookConnection(ADXAddinModule module, Application application)
        {
            this.module = module;
            this.application = application;
            application.ItemSend += OnItemSend;
            ((ApplicationEvents_11_Event)application).Quit += OnQuit;
            ((InspectorsEvents_Event)application.Inspectors).NewInspector += OnNewInspector;
        }

        internal Application Application => application;

        internal IEnumerable<ADXOutlookAppEvents> AppEvents => module.GetContainer().Components.OfType<ADXOutlookAppEvents>().ToList();

        internal IEnumerable<ADXOlFormsManager> FormsManagers => module.GetContainer().Components.OfType<ADXOlFormsManager>().Where(m => m.Owner == module).ToList();

        /// <summary>Loads a ribbon the first time a window that shows it is there (OnRibbonBeforeLoad, OnRibbonLoaded).</summary>
        internal void LoadRibbon(string ribbonId)
        {
            if (!loadedRibbons.Add(ribbonId))
            {
                return;
            }
            var xml = RibbonXml.Build(module, ribbonId);
            module.RaiseRibbonBeforeLoad(ribbonId, xml);
            module.RaiseRibbonLoaded(new RibbonUI());
        }

        /// <summary>Starts watching the explorers Outlook has now.</summary>
        internal void SyncExplorers()
        {
            var open = application.Explorers.Cast<Explorer>().ToList();
            foreach (var explorer in open.Where(e => !explorers.ContainsKey(e)))
            {
                LoadRibbon(RibbonXml.ExplorerRibbon);
                ExplorerEvents_10_SelectionChangeEventHandler selectionChange = () => module.OnUiThread(() => OnSelectionChange(explorer));
                var events = (ExplorerEvents_10_Event)explorer;
                events.SelectionChange += selectionChange;
                explorers[explorer] = () => events.SelectionChange -= selectionChange;
                foreach (var manager in FormsManagers)
                {
                    manager.ExplorerOpened(explorer);
                }
            }
        }

        /// <summary>Watches the inspectors that were open before the module connected.</summary>
        internal void AttachOpenInspectors()
        {
            foreach (var inspector in application.Inspectors.Cast<Inspector>().ToList())
            {
                OpenInspector(inspector);
            }
        }

        private void OnItemSend(object item, ref bool cancel)
        {
            var cancelled = cancel;
            module.OnUiThread(() =>
            {
                foreach (var events in AppEvents)
                {
                    module.Run(() => cancelled = events.RaiseItemSend(item, cancelled));
                }
            });
            cancel = cancelled;
        }

        private void OnQuit()
        {
            module.OnUiThread(() =>
            {
                foreach (var events in AppEvents)
                {
                    module.Run(events.RaiseQuit);
                }
            });
        }

        private void OnNewInspector(Inspector inspector)
        {
            module.OnUiThread(() => OpenInspector(inspector));
        }

        private void OpenInspector(Inspector inspector)
        {
            if (inspectors.ContainsKey(inspector))
            {
                return;
            }
            if (inspector.CurrentItem is _MailItem)
            {
                LoadRibbon(RibbonXml.MailComposeRibbon);
            }
            InspectorEvents_10_ActivateEventHandler activate = () => module.OnUiThread(() => OnInspectorActivate(inspector));
            InspectorEvents_10_CloseEventHandler close = () => module.OnUiThread(() => OnInspectorClose(inspector));
            var events = (InspectorEvents_10_Event)inspector;
            events.Activate += activate;
            events.Close += close;
            inspectors[inspector] = () =>
            {
                events.Activate -= activate;
                events.Close -= close;
            };
            foreach (var manager in FormsManagers)
            {
                manager.InspectorOpened(inspector);
            }
        }

        private void OnInspectorActivate(Inspector inspector)
        {
            foreach (var manager in FormsManagers)
            {
                manager.InspectorActivated(inspector);
            }
        }

        private void OnInspectorClose(Inspector inspector)
        {
            var folderName = ((inspector.CurrentItem as _MailItem)?.Parent as MAPIFolder)?.Name ?? string.Empty;
            foreach (var events in AppEvents)
            {
                module.Run(() => events.RaiseInspectorClose(inspector, folderName));
            }
            foreach (var manager in FormsManagers)
            {
                manager.InspectorClosed(inspector);
            }
            if (inspectors.TryGetValue(inspector, out var detach))
            {
                detach();
                inspectors.Remove(inspector);
            }
        }

        private void OnSelectionChange(Explorer explorer)
        {
            foreach (var manager in FormsManagers)
            {
                manager.ExplorerSelectionChanged(explorer);
            }
        }

        public void Dispose()
        {
            application.ItemSend -= OnItemSend;
            ((ApplicationEvents_11_Event)application).Quit -= OnQuit;
            ((InspectorsEvents_Event)application.Inspectors).NewInspector -= OnNewInspector;
            foreach (var detach in explorers.Values.Concat(inspectors.Values))
            {
                detach();
            }
            explorers.Clear();
            inspectors.Clear();
        }

        /// <summary>
        /// The ribbon handed to OnRibbonLoaded has no members in this stub, unlike Office's
        /// IRibbonUI, which offers Invalidate and InvalidateControl to refresh controls.
        /// </summary>
        private sealed class RibbonUI : IRibbonUI
        {
        }
    }

    /// <summary>The control handed to ribbon callbacks and OnClick handlers.</summary>
    internal sealed class RibbonControl : IRibbonControl
    {
        internal RibbonControl(object context)
        {
            Context = context;
        }

        public object Context { get; }
    }
}
