// Stand-in for Hardcodet's TaskbarIcon (Hardcodet.Wpf.TaskbarNotification, not served): the tray
// icon of QueueMonitor. The shell's tray is not rebuilt: the icon is an element that keeps its
// image, its tooltip, its left-click command and its context menu for the host to use, and shows
// custom balloons as WPF popups that close after their timeout.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private Popup balloon;
        private DispatcherTimer closeTimer;
        private ImageSource iconSource;

        /// <summary>
        /// The icon's image. As in the library, which makes the shell icon from it, it is read from
        /// the application's resources by its pack URI, so an image that is no resource fails here.
        /// </summary>
        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                Application.GetResourceStream(new Uri(value.ToString())).Stream.Dispose();
                iconSource = value;
            }
        }

        public string ToolTipText { get; set; }

        /// <summary>Run when the user clicks the icon.</summary>
        public ICommand LeftClickCommand { get; set; }

        /// <summary>The custom balloon shown now, if any.</summary>
        public UIElement CustomBalloon => balloon?.Child;

        /// <summary>
        /// Shows the content as the icon's balloon, closing the one shown before. With a timeout
        /// (at least 500 ms) it closes by itself after that many milliseconds.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloonContent, PopupAnimation animation, int? timeout)
        {
            if (timeout.HasValue && timeout < 500)
                throw new ArgumentOutOfRangeException(nameof(timeout), "A balloon stays at least 500 ms.");
            CloseBalloon();
            balloon = new Popup { Child = balloonContent, PopupAnimation = animation, Placement = PlacementMode.Mouse, StaysOpen = true, IsOpen = true };
            if (timeout.HasValue)
            {
                closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                closeTimer.Tick += (s, e) => CloseBalloon();
                closeTimer.Start();
            }
        }

        /// <summary>Closes the custom balloon.</summary>
        public void CloseBalloon()
        {
            closeTimer?.Stop();
            closeTimer = null;
            if (balloon != null)
            {
                balloon.IsOpen = false;
                balloon.Child = null;
                balloon = null;
            }
        }

        public void Dispose()
        {
            CloseBalloon();
        }
    }
}
