/*
 * Shows the challenge-response dialog while the progress form is hidden and returns the member ID
 * the user entered. Any dialog result other than true yields null.
 */
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.ViewModels;
using System.Windows;

namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    public class ChallengeResponseAuthWorkflow
    {
        public string GetCraCode(CActivation oAct, string sCRAEmailAddress)
        {
            string sCRACode = null;
            ProgressForm.HideAndRun(() =>
            {
                var viewModel = new ChallengeResponseAuthViewModel();
                var craForm = new ChallengeResponseAuthForm();
                viewModel.SetResources(craForm.GetResourceManager());
                viewModel.Caption = oAct.pen.penProfile.challengeResponseAuthCaption;
                viewModel.NewUserEmail = sCRAEmailAddress;
                // Both the close and invite commands close the form; ShowDialog's result decides
                // whether the entered ID is kept.
                viewModel.CloseCommand.ClosesForm(craForm);
                viewModel.InviteCommand.ClosesForm(craForm);
                craForm.DataContext = viewModel;
                // ShowDialog returns a nullable bool, so false and null are both treated as no
                // code.
                if(craForm.ShowDialog() == true)
                {
                    sCRACode = viewModel.MemberId;
                }
            });
            return sCRACode;
        }
    }
}
