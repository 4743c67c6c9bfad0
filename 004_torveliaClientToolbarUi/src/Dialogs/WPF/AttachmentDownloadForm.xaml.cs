/*
 * Code-behind for a modal window that asks how to handle a downloaded attachment. Save As opens a
 * save-file dialog seeded with the view model's file name. It then copies the chosen path and the
 * SaveAsFile action back into the view model. Cancel only sets the result to false.
 */
using torvelia.Client.ToolbarUi.Resources;
using Microsoft.Win32;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for AttachmentDownloadForm.xaml
    /// </summary>
    public partial class AttachmentDownloadForm : Window
    {
        public AttachmentDownloadForm() : base()
        {
            InitializeComponent();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            AttachmentDownloadVm Vm = this.DataContext as AttachmentDownloadVm;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = Vm.FileName;
            dlg.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.AllFiles];
            // The save dialog's nullable result becomes this window's result, so this window
            // closes with true when the user saved and false when the user cancelled.
            DialogResult = dlg.ShowDialog();
            // These two assignments run whatever the save dialog returned, so callers must check
            // the window's DialogResult before using SaveAsFullPath.
            Vm.SaveAsFullPath = dlg.FileName;
            Vm.Action = AttachmentDownloadVm.AttachmentDownloadAction.SaveAsFile;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
