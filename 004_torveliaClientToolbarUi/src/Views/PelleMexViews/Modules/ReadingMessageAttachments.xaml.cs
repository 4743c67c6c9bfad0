/*
 * Shows a secure message's attachments as hyperlinks, each linked to a context menu whose items
 * are bound to the chosen attachment. Both a left click and a right-click go through
 * SetMenuItemTagsToId. That method copies the hyperlink's Tag, an attachment Id, onto every menu
 * item. It then points each item's DataContext at the matching attachment in the
 * SecureMessageViewModel held as this control's DataContext. The click path takes the menu from
 * the Grid two levels above the link and opens it itself. The right-click path retags the
 * hyperlink's own ContextMenu before it shows.
 */
using System.Linq;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules {
    /// <summary>
    /// Interaction logic for ReadingMessageAttachments.xaml
    /// </summary>
    public partial class ReadingMessageAttachments : UserControl {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public ReadingMessageAttachments() {
            InitializeComponent();
        }

        /// <summary>
        /// Requires the nesting Hyperlink in TextBlock in Grid; any other parent makes a cast
        /// throw, and a Grid with no ContextMenu throws when opened.
        /// </summary>
        private void AttachmentLink_OnClick(object sender, RoutedEventArgs e) {
            var source = e.Source;
            var hyperlink = (Hyperlink) source;
            var link = hyperlink.Parent;
            var txtBlock = (TextBlock) link;
            var owner = (Grid) txtBlock.Parent;
            var ctxMenu = owner.ContextMenu;

            SetMenuItemTagsToId(ctxMenu, hyperlink);

            ctxMenu.IsOpen = true;
        }

        /// <summary>
        /// Returns null when DataContext is null and throws InvalidCastException if it holds any
        /// other type.
        /// </summary>
        private SecureMessageViewModel GetSlip() {
            return (SecureMessageViewModel) DataContext;
        }

        private void AttachmentLink_OnContextMenuOpening(object sender, ContextMenuEventArgs e) {
            var hyperlink = (Hyperlink) sender;
            var ctxMenu = hyperlink.ContextMenu;
            SetMenuItemTagsToId(ctxMenu, hyperlink);
        }

        /// <summary>
        /// Items that are not FrameworkElements are left untouched, and with no view model only Tag
        /// is set.
        /// </summary>
        private void SetMenuItemTagsToId(ContextMenu ctxMenu, Hyperlink c) {
            var slip = GetSlip();

            foreach (var objectMenuItem in ctxMenu.Items) {
                var menuItem = objectMenuItem as FrameworkElement;
                if (menuItem != null) {
                    menuItem.Tag = c.Tag;
                    if (slip != null) {
                        // Tag must hold a boxed int; for example, Tag 7 binds every item to the
                        // attachment with Id 7, or to null if none matches.
                        var theAttachment = slip.Attachments.FirstOrDefault(att => att.Id == (int) c.Tag);
                        if (theAttachment != null) {
                            // Copies the message-level flag onto the shared attachment object on
                            // every tagging, so bound menu items read the current message setting.
                            theAttachment.IsStoreInOlAllowed = slip.IsStoreInOlAllowed;
                        }
                        menuItem.DataContext = theAttachment;
                    }
                }
            }
        }


        public class MenuInfo {
            public ViewModels.PelleMexAttachmentInformation attachmentInfo;
            public MailAttachment attachment;
        }


        public void Connect(int connectionId, object target) {
        }
    }
}
