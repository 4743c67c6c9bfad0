// Stand-in for Add-in Express's ADXAddinModule (AddinExpress.MSO; not served): the base class of
// an Office add-in's module, with the members the add-in's AddinModule uses. The host connects a
// module through ADXHost (ADXHost.cs), which sets the Host* properties and raises the module's
// events. The module belongs to the thread that created it (the host's UI thread, which must run a
// WinForms message loop): SendMessage, callable from any thread, posts the message to that thread,
// where OnSendMessage is raised. An exception thrown by a handler of a module event is passed to
// OnError; if no OnError handler marks it handled, it is thrown on.
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);

    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);

    public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);

    /// <summary>The Office applications a module is written for.</summary>
    public enum ADXOfficeHostApp
    {
        ohaOutlook = 1
    }

    /// <summary>
    /// How Outlook ends. With Fast, Outlook does not disconnect its add-ins when it quits, so
    /// ADXHost.Disconnect raises no AddinBeginShutdown; only the Outlook Quit event tells.
    /// </summary>
    public enum OutlookShutdownBehavior
    {
        Normal,
        Fast
    }

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error)
        {
            ADXError = error;
        }

        /// <summary>The exception a handler threw.</summary>
        public Exception ADXError { get; }

        /// <summary>Set to true to stop the exception from being thrown on.</summary>
        public bool Handled { get; set; }
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message, IntPtr wParam)
        {
            Message = message;
            WParam = wParam;
        }

        public int Message { get; }

        public IntPtr WParam { get; }
    }

    public class ADXRibbonBeforeLoadEventArgs : EventArgs
    {
        public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml)
        {
            RibbonId = ribbonId;
            Xml = xml;
        }

        /// <summary>The Office ribbon being loaded, e.g. "Microsoft.Outlook.Explorer".</summary>
        public string RibbonId { get; }

        /// <summary>The ribbon XML built from the module's ribbon controls; a handler may change it.</summary>
        public string Xml { get; set; }
    }

    public class ADXAddinModule : Component
    {
        private static ADXAddinModule currentInstance;
        private readonly SynchronizationContext uiContext;
        private readonly Thread uiThread;
        private IContainer ownContainer;

        public ADXAddinModule()
        {
            // Like the first WinForms control made on a thread, the module installs a WinForms
            // synchronization context there if the thread has none.
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            uiContext = SynchronizationContext.Current;
            uiThread = Thread.CurrentThread;
            currentInstance = this;
        }

        public event ADXEvents_EventHandler AddinInitialize;

        public event ADXEvents_EventHandler AddinStartupComplete;

        public event ADXEvents_EventHandler AddinBeginShutdown;

        public event ADXError_EventHandler OnError;

        public event ADXSendMessage_EventHandler OnSendMessage;

        public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;

        public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;

        /// <summary>The module created last and not yet disposed.</summary>
        public static ADXAddinModule CurrentInstance => currentInstance;

        public string AddinName { get; set; }

        public string Description { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>The host's application object (Outlook's Application), set by ADXHost.Connect.</summary>
        public object HostApplication { get; internal set; }

        /// <summary>The host's version, such as "16.0.0.0".</summary>
        public string HostVersion { get; internal set; }

        public int HostMajorVersion
        {
            get
            {
                if (string.IsNullOrEmpty(HostVersion))
                {
                    return 0;
                }
                return int.Parse(HostVersion.Split('.')[0]);
            }
        }

        public string HostName { get; internal set; }

        public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }

        /// <summary>True between ADXHost.Connect and ADXHost.Disconnect.</summary>
        internal bool Connected { get; set; }

        /// <summary>The module's link to Outlook's events while connected.</summary>
        internal OutlookConnection Connection { get; set; }

        /// <summary>The container that holds the module's components (ribbon controls, events, forms manager).</summary>
        public virtual IContainer GetContainer()
        {
            if (ownContainer == null)
            {
                ownContainer = new Container();
            }
            return ownContainer;
        }

        /// <summary>Registration with Office (regasm) is not part of the stand-in.</summary>
        public static void ADXRegister(Type t)
        {
            throw new NotSupportedException("The Add-in Express stand-in does not register add-ins with Office; a host connects a module through ADXHost.");
        }

        /// <summary>Registration with Office (regasm) is not part of the stand-in.</summary>
        public static void ADXUnregister(Type t)
        {
            throw new NotSupportedException("The Add-in Express stand-in does not register add-ins with Office; a host connects a module through ADXHost.");
        }

        /// <summary>Removes the module's command bar controls from the host; the stand-in installs none in it.</summary>
        public virtual void UninstallControls()
        {
        }

        /// <summary>The ribbon control (ribbon tab, group, button, menu ...) with that Id, or null.</summary>
        public object FindRibbonControl(string id)
        {
            foreach (var component in GetContainer().Components)
            {
                if (component is ADXRibbonComponent control && control.Id == id)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the message to the module's UI thread, where OnSendMessage is raised with it once
        /// the thread's message loop takes it; returns at once. Callable from any thread.
        /// </summary>
        public void SendMessage(int message)
        {
            uiContext.Post(state => Deliver(message), null);
        }

        private void Deliver(int message)
        {
            var handler = OnSendMessage;
            if (handler != null)
            {
                Run(() => handler(this, new ADXSendMessageEventArgs(message, IntPtr.Zero)));
            }
        }

        /// <summary>Whether the add-in was installed by ClickOnce; the stand-in's never is.</summary>
        public bool IsNetworkDeployed()
        {
            return false;
        }

        /// <summary>Whether the add-in was installed by an MSI package from the network; the stand-in's never is.</summary>
        public bool IsMSINetworkDeployed()
        {
            return false;
        }

        public bool IsMSIAutoUpdateEnabled()
        {
            return false;
        }

        /// <summary>The version of a newer MSI package, or empty when there is none; there never is here.</summary>
        public string CheckForMSIUpdates()
        {
            return string.Empty;
        }

        public void LaunchMSIUpdates(string version)
        {
            throw new InvalidOperationException("The add-in was not installed by an MSI package, so it cannot be updated by one.");
        }

        public void CheckForUpdates()
        {
            throw new InvalidOperationException("The add-in was not installed by ClickOnce, so ClickOnce cannot update it.");
        }

        internal void RaiseAddinInitialize() => Raise(AddinInitialize);

        internal void RaiseAddinStartupComplete() => Raise(AddinStartupComplete);

        internal void RaiseAddinBeginShutdown() => Raise(AddinBeginShutdown);

        internal void RaiseRibbonBeforeLoad(string ribbonId, string xml)
        {
            var args = new ADXRibbonBeforeLoadEventArgs(ribbonId, xml);
            var handler = OnRibbonBeforeLoad;
            if (handler != null)
            {
                Run(() => handler(this, args));
            }
        }

        internal void RaiseRibbonLoaded(IRibbonUI ribbon)
        {
            var handler = OnRibbonLoaded;
            if (handler != null)
            {
                Run(() => handler(this, ribbon));
            }
        }

        private void Raise(ADXEvents_EventHandler handler)
        {
            if (handler != null)
            {
                Run(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Runs a handler of the add-in. What it throws goes to OnError and is thrown on unless an
        /// OnError handler marks it handled.
        /// </summary>
        internal void Run(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                var args = new ADXErrorEventArgs(e);
                OnError?.Invoke(args);
                if (!args.Handled)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the action on the module's UI thread and waits for it, as a COM call into Outlook's
        /// thread would; at once when already there. What it throws is thrown here.
        /// </summary>
        internal void OnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread)
            {
                action();
                return;
            }
            Exception error = null;
            uiContext.Send(state =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, null);
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Throws unless called on the thread that created the module.</summary>
        internal void CheckThread()
        {
            if (Thread.CurrentThread != uiThread)
            {
                throw new InvalidOperationException("The module must be driven from the thread that created it.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GetContainer()?.Dispose();
                if (currentInstance == this)
                {
                    currentInstance = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
