/*
 * Lists a secure message's folders as hyperlinks. A click binds every item of the enclosing Grid's
 * context menu to the clicked folder, then opens that menu. The hyperlink's Tag, an Id, is copied
 * onto each FrameworkElement item. The item's DataContext becomes the Folders entry with that Id,
 * looked up in the SecureMessageViewModel held as DataContext.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules {
    /// <summary>
    /// Interaction logic for ReadingMessageFolders.xaml
    /// </summary>
    public partial class ReadingMessageFolders : UserControl {
        public ReadingMessageFolders() {
            InitializeComponent();
        }

        /// <summary>
        /// Tagging must finish before IsOpen is set so items open already bound; the casts require
        /// Hyperlink inside TextBlock inside Grid.
        /// </summary>
        private void AttachmentLink_OnClick(object sender, RoutedEventArgs e) {
            var source = e.Source;
            var hyperlink = (Hyperlink) source;
            var link = hyperlink.Parent;
            var hyperLinkParent = (TextBlock) link;
            var owner = (Grid) hyperLinkParent.Parent;
            var ctxMenu = owner.ContextMenu;

            SetMenuItemTagsToId(ctxMenu, hyperlink);

            ctxMenu.IsOpen = true;
        }

        private void AttachmentLink_OnContextMenuOpening(object sender, ContextMenuEventArgs e) {
        }

        private void SetMenuItemTagsToId(ContextMenu ctxMenu, Hyperlink c) {
            var slip = GetSlip();

            foreach (var objectMenuItem in ctxMenu.Items) {
                var menuItem = objectMenuItem as FrameworkElement;
                if (menuItem != null) {
                    menuItem.Tag = c.Tag;
                    if (slip != null) {
                        // Tag must hold a boxed int; for example, Tag 3 selects the folder with Id
                        // 3, and no match gives null.
                        var theAttachment = slip.Folders.FirstOrDefault(att => att.Id == (int) c.Tag);
                        menuItem.DataContext = theAttachment;
                    }
                }
            }
        }

        private SecureMessageViewModel GetSlip() {
            return (SecureMessageViewModel) DataContext;
        }
    }
}
