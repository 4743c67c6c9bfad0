/*
 * Imports DestroyIcon, which releases a native icon handle. IconReader calls it after cloning a
 * shell icon.
 */
using System;
using System.Runtime.InteropServices;

namespace torvelia.Client.ToolbarUi.Utilities {
    public class User32 {
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
