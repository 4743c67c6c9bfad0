/*
 * ActionOnDispose runs a callback when it is disposed. WindowTools enables or disables a native
 * window whose handle it gets from an object's COM IOleWindow interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Utilities {
	public class ActionOnDispose : IDisposable {
		Action disposeAction;

		public ActionOnDispose(Action a) {
			this.disposeAction = a;
		}

		public void Dispose()
		{
			disposeAction?.Invoke();
			// Clearing the action after it runs makes a second Dispose call do nothing.
			disposeAction = null;
		}
	}

    public static class WindowTools {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool EnableWindow(IntPtr hWnd, bool enable);

		public static void EnableWindow(Object window)
		{
			EnableWindow(GetWindowHandle(window), true);
		}

		public static void DisableWindow(Object window)
		{
			EnableWindow(GetWindowHandle(window), false);
		}

        [ComImport(), ComVisible(false), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000114-0000-0000-C000-000000000046")]
        public interface IOleWindow
        {
            /// <summary>
            /// PreserveSig returns the HRESULT as the int result instead of turning a failure into
            /// an exception.
            /// </summary>
            [PreserveSig]
            int GetWindow(out IntPtr phwnd);
            [PreserveSig]
            int ContextSensitiveHelp(bool fEnterMode);
        }

        /// <summary>
        /// Returns IntPtr.Zero in three cases: the object does not implement IOleWindow, GetWindow
        /// gives no handle, or the COM call throws. The HRESULT from GetWindow is ignored, and only
        /// the handle is checked.
        /// </summary>
        public static IntPtr GetWindowHandle(object explorerOrInspector) {
			try
			{
				var oleWin = explorerOrInspector as IOleWindow;

				if (oleWin != null)
				{ 
					IntPtr pWindow = IntPtr.Zero;

					oleWin.GetWindow(out pWindow);

					if (pWindow != IntPtr.Zero) return pWindow;

					return IntPtr.Zero; 
				}
			} catch (Exception) {
			}

			return IntPtr.Zero;

		}
	}
}
