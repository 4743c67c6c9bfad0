using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL;
using NLog;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Utilities;

namespace galvadex.Client
{
    /// <summary>
    /// Owner and close helpers for the add-in's windows, which open inside Outlook's process but
    /// not as children of a WPF application window. The active-window owner is
    /// galvadex.client.OL.OutlookToolbar.Wpf.WindowExtensions.SetOwnerToActiveWindow.
    /// </summary>
    public static class WpfExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const int GWL_HWNDPARENT = -8;

        /// <summary>
        /// Makes Outlook's main window the owner, so the window stays above Outlook and opens
        /// centred on it. Nothing changes when the process has no main window.
        /// </summary>
        public static void SetOwnerToMainWindow(this Window window)
        {
            var owner = GetMainWindowHandle();
            if (owner != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = owner;
            }
        }

        /// <summary>
        /// Same for a Windows Forms form: the owner is set once the form has its handle, so it can
        /// be called before ShowDialog.
        /// </summary>
        public static void SetOwnerToMainWindow(this System.Windows.Forms.Form form)
        {
            var owner = GetMainWindowHandle();
            if (owner == IntPtr.Zero)
            {
                return;
            }
            if (form.IsHandleCreated)
            {
                SetWindowLongPtr(form.Handle, GWL_HWNDPARENT, owner);
            }
            else
            {
                form.HandleCreated += (s, e) => SetWindowLongPtr(form.Handle, GWL_HWNDPARENT, owner);
            }
        }

        /// <summary>
        /// Makes the Outlook window the user is working in (an explorer or an inspector) the
        /// owner; falls back to Outlook's main window when it has none. Call it on Outlook's
        /// thread.
        /// </summary>
        public static void SetOwnerToActiveOutlookWindow(this Window window)
        {
            var owner = IntPtr.Zero;
            try
            {
                var activeWindow = AddinModule.CurrentInstance?.outlookApp?.ActiveWindow();
                if (activeWindow != null)
                {
                    owner = WindowTools.GetWindowHandle(activeWindow);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Can't get the active Outlook window.");
            }

            if (owner == IntPtr.Zero)
            {
                owner = GetMainWindowHandle();
            }
            if (owner != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = owner;
            }
        }

        /// <summary>
        /// A command that closes the window with the given dialog result.
        /// </summary>
        public static ICommand CreateCloseCommand(this Window window, bool? dialogResult)
        {
            var command = new CloseCommand(dialogResult);
            command.CloseRequested += BasicCommand.CreateCloseHandler(window);
            return command;
        }

        /// <summary>
        /// Lets the command close the window: when it asks to close (after its work succeeded),
        /// the window closes with the result it gives. Returns the command, so it can be used
        /// where it is created. A command that can't ask to close is left as it is.
        /// </summary>
        public static T ClosesForm<T>(this T command, Window window) where T : ICommand
        {
            if (command is BasicCommand basicCommand)
            {
                basicCommand.CloseRequested += BasicCommand.CreateCloseHandler(window);
            }
            else
            {
                logger.Warn($"{command?.GetType().Name} can't close a window.");
            }
            return command;
        }

        /// <summary>
        /// Shows a file dialog owned by a native window (an Outlook explorer or inspector): WPF's
        /// dialogs take only a WPF owner, so an invisible WPF window owned by the native one stands
        /// in for it while the dialog is open. True when the user confirmed the dialog.
        /// </summary>
        public static bool ShowDialog(this Microsoft.Win32.CommonDialog dialog, IntPtr ownerHandle)
        {
            if (ownerHandle == IntPtr.Zero)
            {
                return dialog.ShowDialog() == true;
            }

            var owner = new Window
            {
                Width = 0,
                Height = 0,
                Left = -32000,
                Top = -32000,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false
            };
            new WindowInteropHelper(owner).Owner = ownerHandle;
            try
            {
                owner.Show();
                return dialog.ShowDialog(owner) == true;
            }
            finally
            {
                owner.Close();
            }
        }

        /// <summary>
        /// The same, for a handle given as a number (AddinModule.GetActiveExplorerHandle).
        /// </summary>
        public static bool ShowDialog(this Microsoft.Win32.CommonDialog dialog, int ownerHandle)
        {
            return dialog.ShowDialog(new IntPtr(ownerHandle));
        }

        /// <summary>
        /// A window handle as an owner for Windows Forms dialogs; null for no window, which
        /// ShowDialog treats as no owner.
        /// </summary>
        public static System.Windows.Forms.IWin32Window ToIWin32Window(this IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : new Win32Window(handle);
        }

        private static IntPtr GetMainWindowHandle()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.MainWindowHandle;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Can't get the main window of the process.");
                return IntPtr.Zero;
            }
        }

        private static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            return IntPtr.Size == 8
                ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong)
                : new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
