/*
 * Holds the state of a dialog that asks the user to enter a member ID twice, with prompt labels
 * built from localized resource strings and the current Caption or NewUserEmail. Reactions
 * registered in the constructor rebuild the labels whenever Caption or NewUserEmail changes, and
 * clear Status whenever either ID field is edited. The invite command runs CheckId and raises a
 * close request with true only when both entries are present and equal. Otherwise Status shows the
 * reason and the dialog stays open. The close command empties both ID fields before raising a
 * close request with false.
 */
using System;
using System.Windows.Input;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class ChallengeResponseAuthViewModel : ViewModelBase
    {
        /// <summary>
        /// Text put into the enter, confirm and invitation-instruction labels and into the blank-ID
        /// status message, so one value names the kind of ID throughout the dialog.
        /// </summary>
        public string Caption
        {
            get { return Get<String>(null, "Caption"); }
            set { Set(value, "Caption"); }
        }

        public string NewUserEmail
        {
            get { return Get<String>(null, "NewUserEmail"); }
            set { Set(value, "NewUserEmail"); }
        }

        public string MemberId
        {
            get { return Get<String>(null, "MemberId"); }
            set { Set(value, "MemberId"); }
        }

        public string MemberIdConfirm
        {
            get { return Get<String>(null, "MemberIdConfirm"); }
            set { Set(value, "MemberIdConfirm"); }
        }

        public String Status
        {
            get { return Get<String>(null, "Status"); }
            set { Set(value, "Status"); }
        }
        public ICommand InviteCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public string EnterLblText
        {
            get { return Get<String>(null, "EnterLblText"); }
            set { Set(value, "EnterLblText"); }
        }

        public string ConfirmLblText
        {
            get { return Get<String>(null, "ConfirmLblText"); }
            set { Set(value, "ConfirmLblText"); }
        }

        public string InvitationAdditionalLblText
        {
            get { return Get<String>(null, "InvitationAdditionalLblText"); }
            set { Set(value, "InvitationAdditionalLblText"); }
        }

        public string InvitationInstructionsLblText
        {
            get { return Get<String>(null, "InvitationInstructionsLblText"); }
            set { Set(value, "InvitationInstructionsLblText"); }
        }

        public string NewUserLblText
        {
            get { return Get<String>(null, "NewUserLblText"); }
            set { Set(value, "NewUserLblText"); }
        }

        public ChallengeResponseAuthViewModel()
        {
            // Gives the instructions label a value before any Caption is set, because the Caption
            // reaction is what fills it later.
            InvitationInstructionsLblText = "";

            // Any edit to either ID field removes an earlier validation message, so a stale error
            // does not stay on screen while the user corrects the input.
            React(() => MemberId, () => { Status = String.Empty; });
            React(() => MemberIdConfirm, () => { Status = String.Empty; });

            // All three labels are rebuilt from resource format strings with Caption as the
            // argument, so setting Caption once updates every prompt together.
            React(() => Caption, () =>
            {
                EnterLblText = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.EnterMemberId], Caption);
                ConfirmLblText = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.EnterMemberIdConfirm], Caption);
                InvitationInstructionsLblText = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.NewUserInviteInstructions], Caption);
            });

            // The new-user label takes the email address as its format argument and follows every
            // later change to NewUserEmail.
            React(() => NewUserEmail, () =>
            {
                NewUserLblText = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.NewUserDetectedBlock], NewUserEmail);
            });

            // Both commands keep a reference to this instance so they can run CheckId and reset
            // the ID fields.
            InviteCommand = new InviteCommandImpl(this);
            CloseCommand = new CancelCommandImpl(this);

            // Sample values for the designer only; at run time the caller supplies Caption,
            // NewUserEmail and the IDs.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                NewUserEmail = "alex.morgan@company.example";
                MemberId = "Chewbacca";
                Caption = "MEMBER ID";
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, so only one message is
        /// shown: a blank ID, then a blank confirmation, then a mismatch. On success Status is
        /// emptied and true is returned.
        /// </summary>
        private bool CheckId()
        {
            if (String.IsNullOrEmpty(MemberId))
            {
                Status = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.StatusCannotBeBlank], Caption);
                return false;
            }
            if (String.IsNullOrEmpty(MemberIdConfirm))
            {
                Status = SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.StatusConfirmationEmpty];
                return false;
            }
            // The comparison is ordinal and case-sensitive: "abc" and "ABC" count as a mismatch.
            if (MemberId != MemberIdConfirm)
            {
                Status = SecMsgResources.Instance[SecMsgAddinResourceKey.ChallengeResponseAuth.StatusDoesNotMatch];
                return false;
            }
            Status = String.Empty;
            return true;
        }

        /// <summary>
        /// Command that closes the dialog with a positive result only after validation succeeds.
        /// </summary>
        private class InviteCommandImpl : BasicCommand
        {
            private ChallengeResponseAuthViewModel vm;

            public InviteCommandImpl(ChallengeResponseAuthViewModel vm)
            {
                this.vm = vm;
            }

            public override void OnExecute(object parameter)
            {
                // On failure CheckId has already written the reason to Status, so nothing more is
                // done here and the dialog stays open.
                if (vm.CheckId())
                {
                    RaiseCloseRequested(true);
                }
            }
        }

        private class CancelCommandImpl : BasicCommand
        {
            private ChallengeResponseAuthViewModel vm;

            public CancelCommandImpl(ChallengeResponseAuthViewModel vm)
            {
                this.vm = vm;
            }

            /// <summary>
            /// Nulls both ID fields before closing with false, so a caller that reads the view
            /// model afterwards finds no ID left from the cancelled entry.
            /// </summary>
            public override void OnExecute(object parameter)
            {
                vm.MemberId = null;
                vm.MemberIdConfirm = null;
                RaiseCloseRequested(false);
            }
        }
    }
}
