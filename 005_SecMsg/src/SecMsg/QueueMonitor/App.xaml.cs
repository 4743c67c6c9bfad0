using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Hardcodet.Wpf.TaskbarNotification;
using SecMsg.ClientLib.Attachments.Queue;
using SecMsg.QueueMonitor.Commands;
using SecMsg.QueueMonitor.Queue;
using SecMsg.QueueMonitor.ViewModels;
using SecMsg.QueueMonitor.Views;
using torvelia.Client.ToolbarUi.Resources;

namespace SecMsg.QueueMonitor
{
    /// <summary>
    /// The upload helper: its queue to the add-in, the uploads it shows, and its tray icon with
    /// the uploads popup and an exit item.
    /// </summary>
    public partial class App : Application
    {
        public static App CurrentApp { get; private set; }

        public static AttachmentQueues Queues { get; private set; }

        /// <summary>
        /// The per-user local folder, not the roaming one.
        /// </summary>
        public static string LocalApplicationDataPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string AttachmentsUploadFolder => Program.UploadQueueFolder;

        public QueueMonitorViewModel ViewModel { get; private set; }

        public TaskbarIcon NotifyIcon { get; private set; }

        public AttachmentsPopup Popup { get; private set; }

        public QueueRunner Runner { get; private set; }

        public App(TimeSpan idleTimeOut)
        {
            // Set first, so code run during construction can already reach the app through
            // CurrentApp.
            CurrentApp = this;
            InitializeComponent();
            // These statics always hold what the last App built.
            Queues = new AttachmentQueues(AttachmentsUploadFolder);
            ViewModel = new QueueMonitorViewModel();
            Popup = new AttachmentsPopup { DataContext = ViewModel };
            // Exit is the tray icon's only menu item; a left click opens the uploads popup
            // instead.
            var exit = new MenuItem { Header = SecMsgResources.Instance[SecMsgAddinResourceKey.QueueMonitor.Exit], Command = new ExitApplicationCommand() };
            NotifyIcon = new TaskbarIcon
            {
                // A blank placeholder: the icon's art is not in the source.
                IconSource = new BitmapImage(new Uri("pack://application:,,,/SecMsg.QueueMonitor;component/src/SecMsg/QueueMonitor/Resources/QueueMonitor.ico")),
                ToolTipText = SecMsgResources.Instance[SecMsgAddinResourceKey.QueueMonitor.NotificationIconTooltip],
                LeftClickCommand = new ShowPopupCommand(),
                ContextMenu = new ContextMenu { Items = { exit } }
            };
            Runner = new QueueRunner { TimeOut = idleTimeOut };
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The runner is stopped before the icon. Disposing the TaskbarIcon takes it off the
            // tray, so no stale icon remains after exit.
            Runner.Dispose();
            NotifyIcon.Dispose();
            base.OnExit(e);
        }
    }
}
