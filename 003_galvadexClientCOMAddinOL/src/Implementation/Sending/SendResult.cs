/*
 * Carries the outcome of a send attempt: display pages, a content form, and flags for cancellation
 * and for closing or deleting the mail at once.
 */
using System.Collections.Generic;
using System.Windows;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    public class SendResult
    {
        public List<FrameworkElement> Pages { get; private set; }

        public bool IsCancelled { get; set; }
        public bool CloseMailNow { get; set; }
        public bool DeleteMailNow { get; set; }

        public IContentViewPage ContentForm { get; set; }

        public SendResult()
        {
            // Created empty so callers can add pages without a null check.
            Pages = new List<FrameworkElement>();
        }
    }
}
