/*
 * Opens the contact-support dialog with a localized title and report-error heading, passing empty
 * strings and zero for the remaining details; the parameter is ignored.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Dialogs;
using ctResources = torvelia.Client.ToolbarUi.Resources;
using resources = torvelia.Client.ToolbarUi.Resources.SecMsgResources;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    public class ReportAnErrorCommand : BasicCommand
    {
        public ReportAnErrorCommand()
        {
        }

        public override void OnExecute(object parameter)
        {
            ToolbarErrors.ShowContactSupportDialog(resources.Instance[ctResources.SecMsgAddinResourceKey.ReportError.Title],
                                                   resources.Instance[ctResources.SecMsgAddinResourceKey.ReportError.ReportErrorTitle],
                                                                        "", 0, "", "");
        }
    }
}
