/*
 * Lists a secure message's e-signature documents as hyperlinks. Clicking one binds the context
 * menu of the Grid holding the link to that document, then opens the menu. SetMenuItemTagsToId
 * copies the hyperlink's Tag onto every FrameworkElement item. When DataContext is a
 * SecureMessageViewModel, it also sets each item's DataContext to the ESignatureDocuments entry
 * whose Id equals that Tag.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules
{
    /// <summary>
    /// Interaction logic for ReadingMessageEsignatureDocuments.xaml
    /// </summary>
    public partial class ReadingMessageEsignatureDocuments : UserControl
    {
        public ReadingMessageEsignatureDocuments()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Walks Parent from Hyperlink to TextBlock to Grid; the casts throw unless the markup
        /// nests the link exactly that way.
        /// </summary>
        private void AttachmentLink_OnClick(object sender, RoutedEventArgs e) {
            var source = e.Source;
            var hyperlink = (Hyperlink)source;
            var link = hyperlink.Parent;
            var txtBlock = (TextBlock)link;
            var owner = (Grid)txtBlock.Parent;
            var ctxMenu = owner.ContextMenu;

            SetMenuItemTagsToId(ctxMenu, hyperlink);

            ctxMenu.IsOpen = true;
        }

        private void AttachmentLink_OnContextMenuOpening(object sender, ContextMenuEventArgs e) {
        }

        private void SetMenuItemTagsToId(ContextMenu ctxMenu, Hyperlink c) {
            var slip = GetSlip();

            foreach (var objectMenuItem in ctxMenu.Items)
            {
                var menuItem = objectMenuItem as FrameworkElement;
                if (menuItem != null)
                {
                    menuItem.Tag = c.Tag;
                    if (slip != null)
                    {
                        // Tag must hold a boxed int; when no document has that Id, the item's
                        // DataContext becomes null.
                        var theDocument = slip.ESignatureDocuments.FirstOrDefault(att => att.Id == (int)c.Tag);
                        menuItem.DataContext = theDocument;
                    }
                }
            }

        }

        private SecureMessageViewModel GetSlip() {
            return (SecureMessageViewModel) DataContext;
        }

    }
}
