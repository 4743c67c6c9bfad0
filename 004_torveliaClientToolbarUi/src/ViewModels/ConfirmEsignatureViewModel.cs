/*
 * Backs a confirmation step for sending documents for electronic signature, holding the
 * participants, the attachment view models and a confirmed flag. Both lists are always created in
 * the constructor, so bindings start with collections rather than null. At design time they hold
 * sample entries. The confirm and cancel commands are plain auto-properties that the caller
 * assigns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class ConfirmEsignatureViewModel : ViewModelBase
    {
        public ConfirmEsignatureViewModel()
        {
            if (IsInDesignModeStatic)
            {
                Participants = new List<PelleMexParticipant>()
                {
                    new PelleMexParticipant() { Name = "Alex Morgan", EmailAddress = "alex.morgan@company.example" },
                    new PelleMexParticipant() { Name = "Sam Rivera", EmailAddress = "sam.rivera@company.example" },
                };
                Documents = new List<ESignatureAttachmentViewModel>()
                {
                    new ESignatureAttachmentViewModel() { FullPath = @"c:\test.pdf", IsSignatureRequired = true, IsSigned = false, Deadline = DateTime.Now.AddDays(7) }
                };
            }
            else
            {
                // Empty lists at run time; the caller replaces or fills them before the view is
                // shown.
                Participants = new List<PelleMexParticipant>();
                Documents = new List<ESignatureAttachmentViewModel>();
            }
        }

        /// <summary>
        /// Starts false and is set by whoever handles the confirm or cancel command.
        /// </summary>
        public bool IsConfirmed
        {
            get { return Get<Boolean>(false, "IsConfirmed"); }
            set { Set(value, "IsConfirmed"); }
        }

        public List<PelleMexParticipant> Participants
        {
            get { return Get<List<PelleMexParticipant>>(null, "Participants"); }
            set { Set(value, "Participants"); }
        }

        public List<ESignatureAttachmentViewModel> Documents
        {
            get { return Get<List<ESignatureAttachmentViewModel>>(null, "Documents"); }
            set { Set(value, "Documents"); }
        }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }
    }
}
