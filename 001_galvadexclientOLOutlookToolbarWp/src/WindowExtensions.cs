using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Owner helpers for windows opened from inside the host application.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Makes the calling thread's active window (a WPF or a host window) the owner, so the
        /// window stays above it; nothing changes when the thread has no active window.
        /// </summary>
        public static void SetOwnerToActiveWindow(this Window window)
        {
            var active = GetActiveWindow();
            if (active != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = active;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
    }
}
