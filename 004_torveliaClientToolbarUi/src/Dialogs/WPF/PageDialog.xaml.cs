/*
 * Window that hosts a stack of content pages and can be tied to a secure message without keeping
 * that message alive. Each instance registers itself in a static list of weak references.
 * FindDialog searches that list under a lock so a caller can reuse an open dialog that passes its
 * test, for example TestMessage on the dialog's message. Page operations pass straight through to
 * the inner view panel, and closing the window clears it. Rectangles along the edges resize the
 * window while a mouse drag holds capture.
 */
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Views;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;


namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for PageDialog.xaml
    /// </summary>
    public partial class PageDialog : Window, IContentViewPage
    {
        /// <summary>
        /// Weak, so an open dialog does not keep its message from being collected; stays null when
        /// the dialog is constructed without a message.
        /// </summary>
        private WeakReference<SecureMessageViewModel> message;
        private bool ResizeInProcess;
        /// <summary>
        /// Registry of every constructed dialog. The weak entries let closed dialogs be collected,
        /// and FindDialog prunes entries whose target is gone.
        /// </summary>
        private static List<WeakReference<PageDialog>> all = new List<WeakReference<PageDialog>>();

        public Views.ContentViews.ContentViewPanel ViewPanel
        {
            get { return viewPanel; }
        }

        public PageDialog(SecureMessageViewModel msg)
        {
            if (msg != null)
            {
                message = new WeakReference<SecureMessageViewModel>(msg);
            }
            this.InitializeComponent();
            lock (all)
            {
                all.Add(new WeakReference<PageDialog>(this));
            }
        }

        /// <summary>
        /// Returns the first live dialog for which func is true, or null. Dead entries are removed
        /// only when nothing matches, because a match returns before the pruning loop runs.
        /// </summary>
        public static IContentViewPage FindDialog(Func<PageDialog, bool> func)
        {
            List<WeakReference<PageDialog>> deadEntries = new List<WeakReference<PageDialog>>();
            lock (all)
            {
                foreach (WeakReference<PageDialog> weakReference in all)
                {
                    PageDialog test = null;
                    if (!  weakReference.TryGetTarget(out test)) { deadEntries.Add(weakReference); } else if (func(test)) { return test; }
                }
                foreach (WeakReference<PageDialog> deadEntry in deadEntries)
                {
                    all.Remove(deadEntry);
                }
                return null;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }




        #region IContentViewPage Implementation

        /// <inheritdoc/>
        public void Push(FrameworkElement page, bool preserve = false)
        {
            viewPanel.Push(page, preserve);
        }

        /// <inheritdoc/>
        public void Pop()
        {
            viewPanel.Pop();
        }

        /// <inheritdoc/>
        public void Pop(ref FrameworkElement page)
        {
            viewPanel.Pop(ref page);
        }

        /// <inheritdoc/>
        public FrameworkElement CurrentPage
        {
            get { return viewPanel.CurrentPage; }
        }

        /// <inheritdoc/>
        public void Clear()
        {
            viewPanel.Clear();
        }

        /// <inheritdoc/>
        public void Invoke(Action action)
        {
            viewPanel.Dispatcher.Invoke(action);
        }

        #endregion IContentViewPage Implementation

        /// <summary>
        /// Returns false when there is no message or it has been collected; otherwise the caller's
        /// test decides.
        /// </summary>
        public bool TestMessage(Func<SecureMessageViewModel, bool> func)
        {
            SecureMessageViewModel mesage = null;
            if (message?.TryGetTarget(out mesage) != true)
            {
                return false;
            }

            return func(mesage);
        }

        private void PageDialog_OnClosed(object sender, EventArgs e)
        {
            // Closing clears every page, not just the current one.
            viewPanel.ClearAll();
        }

        /// <summary>
        /// Capturing the mouse keeps move events coming to the edge rectangle after the pointer
        /// leaves it during a drag.
        /// </summary>
        private void Resize_Init(object sender, MouseButtonEventArgs e)
        {
            Rectangle senderRect = sender as Rectangle;
            if (senderRect != null)
            {
                ResizeInProcess = true;
                senderRect.CaptureMouse();
            }
        }
        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            Rectangle senderRect = sender as Rectangle;
            if (senderRect != null)
            {
                ResizeInProcess = false;
                senderRect.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Each rectangle's Tag must hold the window, and its name picks the edges to move: a name
        /// containing both "top" and "left" moves both. Positions are measured relative to the
        /// window, with a 5-pixel offset.
        /// </summary>
        private void Resizeing_Form(object sender, MouseEventArgs e)
        {
            if (ResizeInProcess)
            {
                Rectangle senderRect = sender as Rectangle;
                Window mainWindow = senderRect.Tag as Window;
                if (senderRect != null)
                {
                    double width = e.GetPosition(mainWindow).X;
                    double height = e.GetPosition(mainWindow).Y;
                    senderRect.CaptureMouse();
                    // For the right edge, the pointer's X plus 5 becomes the width: X = 400 gives
                    // 405.
                    if (senderRect.Name.ToLower().Contains("right"))
                    {
                        width += 5;
                        if (width > 0)
                            mainWindow.Width = width;
                    }
                    // For the left edge, a pointer at X = -20 gives -25, so the window moves 25
                    // left and grows by 25 and its right edge stays put; Width is set only when
                    // the result is positive.
                    if (senderRect.Name.ToLower().Contains("left"))
                    {
                        width -= 5;
                        mainWindow.Left += width;
                        width = mainWindow.Width - width;
                        if (width > 0)
                        {
                            mainWindow.Width = width;
                        }
                    }
                    if (senderRect.Name.ToLower().Contains("bottom"))
                    {
                        height += 5;
                        if (height > 0)
                            mainWindow.Height = height;
                    }
                    // Works like the left edge but on the vertical axis: Top shifts by the offset
                    // and Height changes by the same amount.
                    if (senderRect.Name.ToLower().Contains("top"))
                    {
                        height -= 5;
                        mainWindow.Top += height;
                        height = mainWindow.Height - height;
                        if (height > 0)
                        {
                            mainWindow.Height = height;
                        }
                    }

                }
            }
        }


    }
}
