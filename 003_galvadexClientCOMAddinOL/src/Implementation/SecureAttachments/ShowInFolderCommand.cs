/*
 * Opens Windows Explorer with one file selected by passing "/select," and the quoted path to
 * explorer.exe; the path comes from the supplied function and is read each time the command runs
 * rather than when it is built.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using System;
using System.Diagnostics;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    public class ShowInFolderCommand : BasicCommand
    {
        private readonly Func<String> getFullPath;

        public ShowInFolderCommand(Func<string> getFullPath)
        {
            this.getFullPath = getFullPath;
        }

        public override void OnExecute(object parameter)
        {
            var command = string.Format("/select, \"{0}\"", getFullPath.Invoke());
            Process.Start("explorer.exe", command);
        }
    }
}
