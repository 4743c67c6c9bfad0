/*
 * Holds the editable texts and the two commands of a support-contact form, storing each text
 * through the base class's Get and Set helpers. Inside the designer the constructor fills sample
 * texts so a layout shows content. At run time the texts start unset, except the title, button
 * caption and version, whose getters pass a fallback as Get's second argument.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    public class ReportErrorVm : ViewModelBase
    {
        public ReportErrorVm()
        {
            // The sample values are assigned only when IsInDesignModeStatic is true; outside the
            // designer the constructor assigns nothing.
            if (IsInDesignModeStatic)
            {
                ReportTitle = "Contact Support";
                SystemMessage = "Cannot connect to Messaging Service. Please reboot!";
                EmailAddress = "user@mail.example";
                ProblemDescription = "The screen went blank as soon as I clicked 'send'.";
            }
        }

        public string ReportTitle
        {
            get { return Get(() => ReportTitle, "Contact Support");  }
            set { Set(value, () => ReportTitle); }
        }

        public string ActionButtonContent
        {
            get { return Get(() => ActionButtonContent, "Send"); }
            set { Set(value, () => ActionButtonContent); }
        }

        public string EmailAddress
        {
            get { return Get(() => EmailAddress); }
            set { Set(value, () => EmailAddress); }
        }


        public string ProblemDescription
        {
            get { return Get(() => ProblemDescription); }
            set { Set(value, () => ProblemDescription); }
        }

        public string SystemMessage
        {
            get { return Get(() => SystemMessage); }
            set { Set(value, () => SystemMessage); }
        }

        public string Version
        {
            get { return Get(() => Version, "v 5.0 (5012.58392)"); }
            set { Set(value, () => Version); }
        }

        /// <summary>
        /// Both commands are auto-properties that bypass Set, so assigning a new command raises no
        /// change notification.
        /// </summary>
        public ICommand ContactSupportCommand { get; set; }

        public ICommand ViewSupportInfoCommand { get; set; }
    }
}
