using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.EventHandling;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// The mail item event owners of the running Outlook: one for the active explorer (its
    /// selection and inline responses), one per open mail inspector, and the one for the item
    /// context menu. ActiveItem is the owner whose window was activated last.
    /// </summary>
    public class CMailItemEventHandlerCollection : IEnumerable<CMailItemEvents>, IDisposable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The explorer pane whose selection handler is fed by the explorer owner. Kept so that a
        /// pane made before Attach is connected once the explorer owner exists.
        /// </summary>
        private static olfrmExplorerDS explorerPane;

        private readonly object sync = new object();
        private readonly List<CInspectorMailItemEventHandler> inspectorHandlers = new List<CInspectorMailItemEventHandler>();
        private Inspectors inspectors;
        private CApplicationMailItemEventHandler application;
        private CMailItemEvents activeItem;
        private bool disposed;

        private CMailItemEventHandlerCollection(_Application app)
        {
            var explorer = app.ActiveExplorer();
            if (explorer != null)
            {
                ActiveExplorer = new CExplorerMailItemEventHandler(explorer);
                ActiveExplorer.Activate += OnHandlerActivate;
            }
            else
            {
                logger.Info("No active explorer; only inspectors are followed.");
            }

            inspectors = app.Inspectors;
            if (inspectors != null)
            {
                ((InspectorsEvents_Event)inspectors).NewInspector += Inspectors_NewInspector;
            }
        }

        public static CMailItemEventHandlerCollection Instance { get; private set; }

        /// <summary>
        /// True while the active explorer shows an inline response.
        /// </summary>
        public static bool IsInlineResponse => Instance?.ActiveExplorer?.IsInlineResponse == true;

        /// <summary>
        /// Replaces any earlier collection by one following the given Outlook.
        /// </summary>
        public static void Attach(_Application app)
        {
            var previous = Instance;
            Instance = new CMailItemEventHandlerCollection(app);
            previous?.Dispose();

            if (explorerPane != null)
            {
                AttachPelleMexToSelectionChange(explorerPane);
            }
        }

        /// <summary>
        /// Sends the explorer owner's selection changes to the pane. The pane made last wins.
        /// </summary>
        public static void AttachPelleMexToSelectionChange(olfrmExplorerDS form)
        {
            explorerPane = form;
            var explorer = Instance?.ActiveExplorer;
            if (explorer != null && form != null)
            {
                explorer.SelectionChange = args => form.ExplorerSelectionChange(args.Item);
            }
        }

        public CExplorerMailItemEventHandler ActiveExplorer { get; private set; }

        /// <summary>
        /// The owner of the window activated last; the explorer owner when none was or when that
        /// window has closed.
        /// </summary>
        public CMailItemEvents ActiveItem
        {
            get
            {
                lock (sync)
                {
                    return activeItem ?? ActiveExplorer;
                }
            }
        }

        public CMailItemEvents.EAttachedTo ActiveType => ActiveItem?.AttachedTo ?? CMailItemEvents.EAttachedTo.Explorer;

        /// <summary>
        /// The owner for items reached through the item context menu; setting it disposes the
        /// previous one.
        /// </summary>
        public CApplicationMailItemEventHandler Application
        {
            get
            {
                return application;
            }
            set
            {
                var previous = application;
                application = value;
                if (previous != null && previous != value)
                {
                    DisposeHandler(previous);
                }
            }
        }

        /// <summary>
        /// Records the message GUID on every owner whose item is the given one.
        /// </summary>
        public void SetMessageGuid(_MailItem mailItem, string messageGuid)
        {
            if (mailItem == null)
            {
                return;
            }

            foreach (var handler in this)
            {
                using (var cc = new CComContainer())
                {
                    try
                    {
                        if (mailItem.IsSame(handler.GetCurrentItem(cc)))
                        {
                            handler.MessageGuid = messageGuid;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        logger.Info(ex, "Cannot compare an attached item while setting its message GUID.");
                    }
                }
            }
        }

        /// <summary>
        /// The owners showing the given view model, or another view model of the same Outlook item.
        /// </summary>
        public IEnumerable<CMailItemEvents> FindEventHandlers(SecureMessageViewModel viewModel)
        {
            if (viewModel == null)
            {
                return Enumerable.Empty<CMailItemEvents>();
            }

            return this.Where(handler =>
            {
                var current = handler.CurrentViewModel;
                return current != null
                       && (current == viewModel
                           || (viewModel.OutlookId != null && current.OutlookId == viewModel.OutlookId));
            }).ToList();
        }

        public IEnumerator<CMailItemEvents> GetEnumerator()
        {
            var all = new List<CMailItemEvents>();
            lock (sync)
            {
                if (ActiveExplorer != null)
                {
                    all.Add(ActiveExplorer);
                    if (ActiveExplorer.InlineResponseHandler != null)
                    {
                        all.Add(ActiveExplorer.InlineResponseHandler);
                    }
                }
                all.AddRange(inspectorHandlers);
                if (application != null)
                {
                    all.Add(application);
                }
            }
            return all.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Stops following Outlook and disposes every owner. Instance stays set, now empty.
        /// </summary>
        public void Dispose()
        {
            List<CMailItemEvents> all;
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                all = this.ToList();
                inspectorHandlers.Clear();
                activeItem = null;
            }

            if (inspectors != null)
            {
                ((InspectorsEvents_Event)inspectors).NewInspector -= Inspectors_NewInspector;
                inspectors = null;
            }

            ActiveExplorer?.DetachExplorerEvents();
            ActiveExplorer = null;
            application = null;

            foreach (var handler in all)
            {
                DisposeHandler(handler);
            }
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            try
            {
                if (!(inspector?.CurrentItem is MailItem))
                {
                    return;
                }

                var handler = new CInspectorMailItemEventHandler(inspector);
                handler.Activate += OnHandlerActivate;
                handler.WindowClosed += OnInspectorClosed;
                lock (sync)
                {
                    inspectorHandlers.Add(handler);
                    // A new inspector comes to the front, so its item is the active one.
                    activeItem = handler;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Cannot follow the new inspector's mail item.");
            }
        }

        private void OnHandlerActivate(CMailItemEvents handler)
        {
            lock (sync)
            {
                activeItem = handler;
            }
        }

        private void OnInspectorClosed(CMailItemEvents handler)
        {
            var inspectorHandler = handler as CInspectorMailItemEventHandler;
            lock (sync)
            {
                inspectorHandlers.Remove(inspectorHandler);
                if (activeItem == handler)
                {
                    activeItem = null;
                }
            }

            DisposeHandler(handler);
        }

        private static void DisposeHandler(CMailItemEvents handler)
        {
            try
            {
                (handler as CInspectorMailItemEventHandler)?.DetachInspectorEvents();
                handler.Dispose();
            }
            catch (System.Exception ex)
            {
                logger.Info(ex, "Disposing a mail item event owner failed.");
            }
        }
    }
}
