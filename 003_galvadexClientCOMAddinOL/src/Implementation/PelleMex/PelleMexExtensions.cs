/*
 * Extension that puts a pen-information command on the view model and returns the same control
 * unchanged, so the call can be chained.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Panes;
using System.Windows;
using System.Windows.Forms.Integration;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    public static class PelleMexExtensions
    {
        public static WpfPelleMexControl Configure(this WpfPelleMexControl pelleMex, SecureMessageViewModel viewModel)
        {
            viewModel.ShowPenInformationCommand = new ShowPenInfoCommand(viewModel);
            return pelleMex;
        }
    }
}
