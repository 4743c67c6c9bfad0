// Stand-in for Add-in Express's Outlook forms manager (ADXOlFormsManager, ADXOlFormsCollectionItem
// and their event args, AddinExpress.OL; not served). Each enabled collection item names a form
// class of the add-in; the manager makes one instance of it per Outlook explorer (items with an
// ExplorerLayout) and per mail inspector (items with an InspectorLayout), sets its Outlook objects,
// shows it and raises the form's events as the explorer and inspector change. The Outlook events
// reach it through the module's OutlookConnection (OutlookConnection.cs). Layouts, caching,
// splitters and borders are kept but not acted on: every form is a top-level window of its own
// (Forms.cs), and every folder of the in-memory Outlook is a mail folder. What a handler throws goes
// to OnError and is thrown on unless a handler marks it handled; Log keeps what the manager did.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.OL
{
    public enum ADXOlExplorerLayout
    {
        Unknown = 0
    }

    public enum ADXOlInspectorLayout
    {
        Unknown = 0
    }

    [Flags]
    public enum ADXOlExplorerItemTypes
    {
        Mail = 1
    }

    [Flags]
    public enum ADXOlInspectorItemTypes
    {
        Mail = 512
    }

    public enum ADXOlCachingStrategy
    {
    }

    public enum ADXOlInspectorMode
    {
    }

    public enum ADXOlSplitterBehavior
    {
    }

    public enum ADXRegionBorderStyle
    {
        None
    }

    /// <summary>Where a form is embedded; Folder is the folder view of an explorer.</summary>
    public enum EmbeddedFormStates
    {
        Folder = 1
    }

    /// <summary>Where the reading pane sits; the in-memory Outlook has it on the right.</summary>
    public enum ADXOlReadingPaneLayout
    {
        Right
    }

    public class BeforeFormInstanceCreateEventArgs : EventArgs
    {
    }

    public class ReadingPaneShowEventArgs : EventArgs
    {
        public ReadingPaneShowEventArgs(ADXOlReadingPaneLayout layout)
        {
            ReadingPaneLayout = layout;
        }

        public ADXOlReadingPaneLayout ReadingPaneLayout { get; }
    }

    public class ReadingPaneHideEventArgs : EventArgs
    {
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        /// <summary>Set to true to stop the exception from being thrown on.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>What the forms managers did: forms made, shown, hidden, and the errors.</summary>
    public static class Log
    {
        private static readonly List<string> messages = new List<string>();

        public static string GetMessages()
        {
            lock (messages)
            {
                return string.Join(Environment.NewLine, messages);
            }
        }

        internal static void Write(string message)
        {
            lock (messages)
            {
                messages.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
            }
        }
    }

    public class ADXOlFormsCollection : Collection<ADXOlFormsCollectionItem>
    {
        private readonly ADXOlFormsManager manager;

        internal ADXOlFormsCollection(ADXOlFormsManager manager)
        {
            this.manager = manager;
        }

        protected override void InsertItem(int index, ADXOlFormsCollectionItem item)
        {
            item.Manager = manager;
            base.InsertItem(index, item);
        }
    }

    public class ADXOlFormsManager : Component
    {
        public delegate void NewInspector_EventHandler(object inspectorObj);

        public delegate void BeforeFormInstanceCreate_EventHandler(object sender, BeforeFormInstanceCreateEventArgs args);

        public delegate void ReadingPaneShow_EventHandler(object sender, ReadingPaneShowEventArgs args);

        public delegate void ReadingPaneHide_EventHandler(object sender, ReadingPaneHideEventArgs args);

        public delegate void Error_EventHandler(object sender, ErrorEventArgs args);

        public ADXOlFormsManager(IContainer container)
        {
            container?.Add(this);
            Items = new ADXOlFormsCollection(this);
        }

        /// <summary>An inspector opened (before its forms are made).</summary>
        public event NewInspector_EventHandler ADXNewInspector;

        /// <summary>A form instance is about to be made.</summary>
        public event BeforeFormInstanceCreate_EventHandler ADXBeforeFormInstanceCreate;

        public event ReadingPaneShow_EventHandler ADXReadingPaneShow;

        /// <summary>Never raised: the in-memory Outlook's explorers always show the reading pane.</summary>
        public event ReadingPaneHide_EventHandler ADXReadingPaneHide;

        public event Error_EventHandler OnError;

        public ADXOlFormsCollection Items { get; }

        internal ADXAddinModule Owner { get; private set; }

        /// <summary>Makes the manager work for that module's Outlook once the module is connected.</summary>
        public void SetOwner(ADXAddinModule module)
        {
            Owner = module;
        }

        // ---- called by the module's OutlookConnection ----

        /// <summary>An explorer is there: its forms are made and shown, and the reading pane reported.</summary>
        internal void ExplorerOpened(Explorer explorer)
        {
            foreach (var item in Items)
            {
                if (item.ForExplorers && item.GetForm(explorer) == null)
                {
                    Run(() => CreateForm(item, explorer, null, explorer.CurrentFolder));
                }
            }
            Run(() => ADXReadingPaneShow?.Invoke(this, new ReadingPaneShowEventArgs(ADXOlReadingPaneLayout.Right)));
        }

        internal void ExplorerSelectionChanged(Explorer explorer)
        {
            foreach (var form in FormsOf(explorer))
            {
                if (form.Active)
                {
                    Run(form.RaiseSelectionChange);
                }
            }
        }

        internal void InspectorOpened(Inspector inspector)
        {
            Run(() => ADXNewInspector?.Invoke(inspector));
            foreach (var item in Items)
            {
                Run(() => item.ApplyTo(inspector));
            }
        }

        internal void InspectorActivated(Inspector inspector)
        {
            foreach (var form in FormsOf(inspector))
            {
                Run(form.RaiseInspectorActivate);
            }
        }

        internal void InspectorClosed(Inspector inspector)
        {
            foreach (var form in FormsOf(inspector))
            {
                Run(form.RaiseBeforeInspectorSubpaneClose);
                Run(() => CloseForm(form));
            }
        }

        /// <summary>Makes the item's form for the window, sets its Outlook objects and shows it.</summary>
        internal void CreateForm(ADXOlFormsCollectionItem item, Explorer explorer, Inspector inspector, object folder)
        {
            ADXBeforeFormInstanceCreate?.Invoke(this, new BeforeFormInstanceCreateEventArgs());
            var type = FindFormType(item.FormClassName);
            ADXOlForm form;
            try
            {
                form = (ADXOlForm)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvalidOperationException("The form " + item.FormClassName + " could not be made: " + e.InnerException.Message, e.InnerException);
            }
            form.Item = item;
            form.ExplorerObj = explorer;
            form.InspectorObj = inspector;
            form.FolderObj = folder;
            item.Forms.Add(form);
            Log.Write(type.Name + ": made for the " + (explorer != null ? "explorer" : "inspector"));
            ShowForm(form);
        }

        /// <summary>
        /// The form becomes the active one of its window and visible, then ADXBeforeFormShow is
        /// raised (a handler may hide the form again, and it stays hidden), then ADXAfterFormShow.
        /// </summary>
        private void ShowForm(ADXOlForm form)
        {
            form.Active = true;
            if (!form.Visible)
            {
                form.Show();
            }
            form.RaiseBeforeFormShow();
            Log.Write(form.GetType().Name + (form.Visible ? ": shown" : ": hidden by its handler"));
            form.RaiseAfterFormShow();
        }

        private void CloseForm(ADXOlForm form)
        {
            form.Item.Forms.Remove(form);
            form.Active = false;
            if (form.Visible)
            {
                form.Hide();
            }
            Log.Write(form.GetType().Name + ": hidden and closed");
            try
            {
                form.RaiseAfterFormHide();
            }
            finally
            {
                form.Close();
                form.Dispose();
            }
        }

        private Type FindFormType(string name)
        {
            var type = Owner?.GetType().Assembly.GetType(name);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null || !typeof(ADXOlForm).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("No ADXOlForm class " + name + " is loaded.");
            }
            return type;
        }

        private List<ADXOlForm> FormsOf(object window)
        {
            var forms = new List<ADXOlForm>();
            foreach (var item in Items)
            {
                var form = item.GetForm(window);
                if (form != null)
                {
                    forms.Add(form);
                }
            }
            return forms;
        }

        /// <summary>Runs a step; what it throws goes to OnError, and on unless handled.</summary>
        internal void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                Log.Write("error: " + e);
                var args = new ErrorEventArgs(e);
                OnError?.Invoke(this, args);
                if (!args.Handled)
                {
                    throw;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var item in Items)
                {
                    foreach (var form in item.Forms.ToArray())
                    {
                        form.Active = false;
                        form.Close();
                        form.Dispose();
                    }
                    item.Forms.Clear();
                }
            }
            base.Dispose(disposing);
        }
    }

    public class ADXOlFormsCollectionItem : Component
    {
        public ADXOlFormsCollectionItem(IContainer container)
        {
            container?.Add(this);
        }

        public ADXOlCachingStrategy Cached { get; set; }

        public bool Enabled { get; set; } = true;

        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }

        public ADXOlExplorerLayout ExplorerLayout { get; set; }

        /// <summary>The full name of the form class (an ADXOlForm of the add-in) to make.</summary>
        public string FormClassName { get; set; }

        public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }

        public ADXOlInspectorLayout InspectorLayout { get; set; }

        public ADXOlInspectorMode InspectorMode { get; set; }

        public bool IsHiddenStateAllowed { get; set; } = true;

        public ADXRegionBorderStyle RegionBorder { get; set; }

        public ADXOlSplitterBehavior Splitter { get; set; }

        public int FormInstanceCount => Forms.Count;

        internal ADXOlFormsManager Manager { get; set; }

        internal List<ADXOlForm> Forms { get; } = new List<ADXOlForm>();

        internal bool ForExplorers => Enabled && ExplorerLayout != ADXOlExplorerLayout.Unknown
            && (ExplorerItemTypes & ADXOlExplorerItemTypes.Mail) != 0;

        internal bool ForMailInspectors => Enabled && InspectorLayout != ADXOlInspectorLayout.Unknown
            && (InspectorItemTypes & ADXOlInspectorItemTypes.Mail) != 0;

        /// <summary>The index-th form made by this item (0-based).</summary>
        public ADXOlForm FormInstances(int index)
        {
            return Forms[index];
        }

        /// <summary>The item's form in that explorer or inspector, or null.</summary>
        public ADXOlForm GetForm(object explorerOrInspector)
        {
            if (explorerOrInspector == null)
            {
                return null;
            }
            foreach (var form in Forms)
            {
                if (form.ExplorerObj == explorerOrInspector || form.InspectorObj == explorerOrInspector)
                {
                    return form;
                }
            }
            return null;
        }

        /// <summary>The item's form in Outlook's active window (an inspector or explorer), or null.</summary>
        public ADXOlForm GetCurrentForm()
        {
            var application = Application;
            if (application == null)
            {
                return null;
            }
            return GetForm(application.ActiveWindow() ?? application.ActiveExplorer());
        }

        /// <summary>The item's form in the folder view of Outlook's active explorer, or null.</summary>
        public ADXOlForm GetCurrentForm(EmbeddedFormStates state)
        {
            return GetForm(Application?.ActiveExplorer());
        }

        /// <summary>Makes and shows the item's form for the inspector if it has none and shows a mail item.</summary>
        public void ApplyTo(object inspector)
        {
            if (!(inspector is Inspector window) || !ForMailInspectors || GetForm(window) != null)
            {
                return;
            }
            if (!(window.CurrentItem is _MailItem mail))
            {
                return;
            }
            if (Manager == null)
            {
                throw new InvalidOperationException("The item belongs to no forms manager.");
            }
            Manager.CreateForm(this, null, window, mail.Parent as MAPIFolder);
        }

        private _Application Application => Manager?.Owner?.HostApplication as _Application;
    }
}
