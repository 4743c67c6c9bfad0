// Stand-in for the Windows API Code Pack's CommonOpenFileDialog
// (Microsoft.WindowsAPICodePack.Shell, not served): the Vista-style open dialog, here shown with
// WinForms' FolderBrowserDialog when IsFolderPicker is set and OpenFileDialog otherwise. Only the
// members the add-in calls.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>When set, the dialog picks a folder instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>The path chosen, once ShowDialog has returned Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return Show(null);
        }

        /// <summary>
        /// Shows the dialog owned by the window with that handle. A handle that is not one of this
        /// process's WinForms windows (0 included) leaves the dialog without an owner.
        /// </summary>
        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            var owner = ownerWindowHandle == IntPtr.Zero ? null : Control.FromHandle(ownerWindowHandle);
            return Show(owner);
        }

        private CommonFileDialogResult Show(IWin32Window owner)
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                    return Finish(result, dialog.SelectedPath);
                }
            }
            using (var fileDialog = new OpenFileDialog())
            {
                var result = owner == null ? fileDialog.ShowDialog() : fileDialog.ShowDialog(owner);
                return Finish(result, fileDialog.FileName);
            }
        }

        private CommonFileDialogResult Finish(DialogResult result, string path)
        {
            if (result == DialogResult.OK && !string.IsNullOrEmpty(path))
            {
                FileName = path;
                return CommonFileDialogResult.Ok;
            }
            return CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}
