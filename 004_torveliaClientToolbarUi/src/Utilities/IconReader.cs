/*
 * Fetches shell icons through SHGetFileInfo and returns managed Icon copies. GetFileIcon asks for
 * the icon of a name treated as a normal file, and GetFolderIcon asks for the generic folder icon,
 * open or closed. Both pass SHGFI_USEFILEATTRIBUTES, so the shell answers from the name and
 * attribute alone without touching the disk. Each method clones the returned handle into an Icon
 * it owns and then destroys the native handle, so callers dispose only the returned object.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace torvelia.Client.ToolbarUi.Utilities {
    public class IconReader {
        public enum IconSize {
            Large = 0,
            Small = 1
        }

        public enum FolderType {
            Open = 0,
            Closed = 1
        }

        public static Icon GetFileIcon(String name, IconSize size, bool linkOverlay) {
            var shfi = new Shell32.SHFILEINFO();
            var flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (linkOverlay) {
                flags += Shell32.SHGFI_LINKOVERLAY;
            }

            /* Check the size specified for return. */
            if (IconReader.IconSize.Small == size) {
                flags += Shell32.SHGFI_SMALLICON;
            } else {
                flags += Shell32.SHGFI_LARGEICON;
            }

            // With USEFILEATTRIBUTES, only the name's extension matters, so a path that does not
            // exist still yields the icon registered for its type.
            Shell32.SHGetFileInfo(name,
                Shell32.FILE_ATTRIBUTE_NORMAL,
                ref shfi,
                (uint)Marshal.SizeOf(shfi),
                flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to clean-up properly
            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);     // Cleanup

            return icon;
        }

        public static Icon GetFolderIcon(IconSize size, FolderType folderType) {
            var flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (FolderType.Open == folderType) {
                flags += Shell32.SHGFI_OPENICON;
            }

            if (IconReader.IconSize.Small == size) {
                flags += Shell32.SHGFI_SMALLICON;
            } else {
                flags += Shell32.SHGFI_LARGEICON;
            }

			// Get the icon
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
            // A null path together with FILE_ATTRIBUTE_DIRECTORY asks for the folder icon in
            // general rather than the icon of a specific directory.
            Shell32.SHGetFileInfo(null,
                Shell32.FILE_ATTRIBUTE_DIRECTORY,
                ref shfi,
                (uint)Marshal.SizeOf(shfi),
                flags);

            Icon.FromHandle(shfi.hIcon);

            // Copy (clone) the returned icon to a new object, thus 
            // allowing us to clean-up properly
            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);     // Cleanup

            return icon;
        }

    }
}
