/*
 * Holds the state of a recall dialog: the reason text, the two recall commands, the item counts
 * shown as strings, and two note flags that default to true.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    public class RecallMessageVm : ViewModelBase
    {
        public string Reason
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public ICommand RecallJustThisMessageCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand TotalRecallCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Counts are strings, and each reads "0" until a value is set.
        /// </summary>
        public string MessagesToBeRecalled
        {
            get { return Get("0"); }
            set { Set(value); }
        }

        public string SecureFilesToBeRecalled
        {
            get { return Get("0"); }
            set { Set(value); }
        }

        public string EsigDocsToBeRecalled
        {
            get { return Get("0"); }
            set { Set(value); }
        }

        public string FoldersToBeRecalled
        {
            get { return Get("0"); }
            set { Set(value); }
        }

        public bool DisplayNoteOnRecallPopupDocumentsForApproval
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool DisplayNoteOnRecallPopupFolders
        {
            get { return Get(true); }
            set { Set(value); }
        }
    }
}
