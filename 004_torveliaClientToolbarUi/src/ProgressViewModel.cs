/*
 * Tracks a progress value and three message lists for a progress display. Each list keeps only the
 * newest three entries and drops the oldest one first. ProgressMessages entries are their own view
 * models, so a step's IsDone can be flipped later on the item that AddProgressMessage returned. In
 * the designer the constructor fills in sample progress and messages.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    public class ProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared cap for all three lists. For example, the four design-time PushMessage calls
        /// leave "Doing stuff.", "Doing more stuff." and "Cleaning up the stuff.".
        /// </summary>
        const int maxMessages = 3;

        public double Progress
        {
            get { return Get(() => Progress, 0D); }
            set { Set(value, () => Progress); }
        }

        public Session Session { get; set; }

        public bool Cancel { get; set; }
        public Visibility CancelVisibility { get { return Get(Visibility.Visible); } set { Set(value); } }
        public ICommand CloseCommand { get; set; }
        public bool ShouldCloseMailItem { get { return Get<bool>(); } set { Set(value); } }
        public bool ShouldDeleteMailItem { get; set; }

        /// <summary>
        /// One row per step, so a change to IsDone or Message notifies only that row.
        /// </summary>
        public class ProgressMessage : ViewModelBase
        {
            public bool IsDone
            {
                get { return Get<bool>(); }
                set { Set(value); }
            }

            public string Message
            {
                get { return Get<string>(); }
                set { Set(value); }
            }
        }

        public ObservableCollection<ProgressMessage> ProgressMessages { get { return Get<ObservableCollection<ProgressMessage>>(); } private set { Set(value); } }

        /// <summary>
        /// Returns the new item so the caller can mark the step done once it finishes.
        /// </summary>
        public ProgressMessage AddProgressMessage(string message)
        {
            if (ProgressMessages.Count == maxMessages) { ProgressMessages.RemoveAt(0); }
            var item = new ProgressMessage { Message = message };
            ProgressMessages.Add(item);
            return item;
        }

        public ObservableCollection<string> Messages
        {
            get { return Get(() => Messages); }
            set { Set(value, () => Messages); }
        }

        public ObservableCollection<string> SecondaryMessages
        {
            get { return Get(() => SecondaryMessages); }
            set { Set(value, () => SecondaryMessages); }
        }

        public ProgressViewModel()
        {
            // These lists must exist before the design-mode block, because PushMessage and
            // AddProgressMessage read their Count.
            ProgressMessages = new ObservableCollection<ProgressMessage>();
            Messages = new ObservableCollection<string>();
            SecondaryMessages = new ObservableCollection<string>();

            if (IsInDesignModeStatic)
            {
                Progress = 10;
                PushMessage("Starting up.");
                PushMessage("Doing stuff.");
                PushMessage("Doing more stuff.");
                PushMessage("Cleaning up the stuff.");
                AddProgressMessage("Finding Activation").IsDone = true;
                AddProgressMessage("Preparing forwarded file attachments").IsDone = true;
                AddProgressMessage("Sending secure message").IsDone = false;
            }
        }

        public void PushMessage(string msg)
        {
            if (Messages.Count == maxMessages) { Messages.RemoveAt(0); }
            Messages.Add(msg);
        }

        /// <summary>
        /// Sets the value first and then appends the message, dropping the oldest message if three
        /// are already held.
        /// </summary>
        public void Update(double progress, string msg)
        {
            Progress = progress;
            PushMessage(msg);
        }

        public void PushSecondaryMessage(string msg)
        {
            if (SecondaryMessages.Count == maxMessages) { SecondaryMessages.RemoveAt(0); }
            SecondaryMessages.Add(msg);
        }
    }
}
