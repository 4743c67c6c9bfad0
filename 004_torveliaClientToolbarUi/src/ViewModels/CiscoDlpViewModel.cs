/*
 * Holds, for display, three check results for a message: whether the sender is cleared, and
 * whether it is spam-free and malware-free. Each flag has a matching text property. The flags
 * default to false and the texts to null until the caller fills them. ReportSpamCommand is a plain
 * auto-property, so assigning it raises no change notification through the base class.
 */
using torvelia.Client.ToolbarUi.Resources;
using galvadex.client.OL.OutlookToolbar.Wpf;
using System;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class CiscoDlpViewModel : ViewModelBase
    {
        public bool IsSenderCleared
        {
            get { return Get<Boolean>(false, "IsSenderCleared"); }
            set { Set(value, "IsSenderCleared"); }
        }

        public String SenderText
        {
            get { return Get<String>(null, "SenderText"); }
            set { Set(value, "SenderText"); }
        }

        public bool IsSpamFree
        {
            get { return Get<Boolean>(false, "IsSpamFree"); }
            set { Set(value, "IsSpamFree"); }
        }

        public String SpamText
        {
            get { return Get<String>(null, "SpamText"); }
            set { Set(value, "SpamText"); }
        }

        public bool IsMalwareFree
        {
            get { return Get<Boolean>(false, "IsMalwareFree"); }
            set { Set(value, "IsMalwareFree"); }
        }

        public String MalwareText
        {
            get { return Get<String>(null, "MalwareText"); }
            set { Set(value, "MalwareText"); }
        }

        public ICommand ReportSpamCommand { get; set; }
    }
}
