/*
 * Decides which notes the recall dialog shows. The approval-documents note appears unless the
 * option read through RegistryUtils is set, in which case it needs e-signatures enabled. The
 * folders note needs both large files and folder attachment enabled, and missing settings count as
 * disabled.
 */
using SecMsg.ClientLib.Utilities;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class RecallPopup
    {
        public static bool DisplayNoteOnRecallPopupDocumentsForApproval(SecureMessageViewModel message)
        {
            if (RegistryUtils.RemoveNoteOnRecallPopupDocumentsForApproval == true)
            {
                return message.Binding.ServiceSettings?.ESignatures?.Enabled == true;
            }
            return true;
        }

        public static bool DisplayNoteOnRecallPopupFolders(SecureMessageViewModel message)
        {
            if (message.Binding.ServiceSettings?.SecureLargeFiles?.Enabled == true)
            {
                return message.Binding.ServiceSettings?.EnableAttachFolder?.Enabled == true;
            }
            return false;
        }
    }
}
