/*
 * Shows the last page of a list used as a stack. Every change ends in Show, which sets Content to
 * that page, or to null when the list is empty. Clear keeps only the pages pushed as preserved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.ContentViews
{
    /// <summary>
    /// Holds a stack of pages and shows the top one. Pages pushed as preserved stay through
    /// Clear; ClearAll removes every page.
    /// </summary>
    public class ContentViewPanel : ContentControl
    {
        private class Entry
        {
            public FrameworkElement Page;
            public bool Preserve;
        }

        private readonly List<Entry> pages = new List<Entry>();

        public FrameworkElement CurrentPage => pages.LastOrDefault()?.Page;

        public bool Empty => pages.Count == 0;

        public void Push(FrameworkElement page, bool preserve)
        {
            pages.Add(new Entry { Page = page, Preserve = preserve });
            Show();
        }

        public void Pop()
        {
            // On an empty stack nothing is removed and Content stays null.
            if (pages.Count > 0)
                pages.RemoveAt(pages.Count - 1);
            Show();
        }

        public void Pop(ref FrameworkElement page)
        {
            var shown = page;
            // Matches by reference and removes every entry of the page; the ref is cleared only if
            // one was found.
            if (pages.RemoveAll(e => e.Page == shown) > 0)
                page = null;
            Show();
        }

        public void Clear()
        {
            // Preserved pages keep their order, e.g. [A preserved, B, C preserved] becomes [A, C],
            // showing C.
            pages.RemoveAll(e => !e.Preserve);
            Show();
        }

        public void ClearAll()
        {
            pages.Clear();
            Show();
        }

        private void Show()
        {
            Content = CurrentPage;
        }
    }
}
