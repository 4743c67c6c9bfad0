using System;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages
{
    /// <summary>
    /// A place that shows a stack of pages, the top one visible: a dialog window or a pane.
    /// </summary>
    public interface IContentViewPage
    {
        /// <summary>Shows the page on top; a preserved page stays through Clear.</summary>
        void Push(FrameworkElement page, bool preserve = false);

        /// <summary>Removes the top page.</summary>
        void Pop();

        /// <summary>Removes this page wherever it is in the stack, and clears the reference.</summary>
        void Pop(ref FrameworkElement page);

        FrameworkElement CurrentPage { get; }

        /// <summary>Removes every page that is not preserved.</summary>
        void Clear();

        /// <summary>Runs the action on the thread of the page's window.</summary>
        void Invoke(Action action);
    }
}
