using System.Windows.Forms;
using AddinExpress.OL;

namespace galvadex.Client.COMAddin.OL.Panes
{
    /// <summary>
    /// The explorer's read-only reading pane (CConfig.readOnlyReadMode): shows the retrieved body
    /// of the selected secure message as HTML instead of writing it into the mail item.
    /// </summary>
    public class ExplorerReadingPaneForm : ADXOlForm
    {
        private System.ComponentModel.IContainer components;
        private WebBrowser browser;

        public ExplorerReadingPaneForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The HTML shown in the pane.
        /// </summary>
        public string Html
        {
            get { return browser.DocumentText; }
            set { browser.DocumentText = value ?? string.Empty; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            browser = new WebBrowser();
            SuspendLayout();
            // 
            // browser
            // 
            browser.AllowWebBrowserDrop = false;
            browser.Dock = DockStyle.Fill;
            browser.IsWebBrowserContextMenuEnabled = false;
            browser.Name = "browser";
            browser.ScriptErrorsSuppressed = true;
            browser.WebBrowserShortcutsEnabled = true;
            // 
            // ExplorerReadingPaneForm
            // 
            ClientSize = new System.Drawing.Size(400, 300);
            Controls.Add(browser);
            Name = "ExplorerReadingPaneForm";
            Text = "ExplorerReadingPaneForm";
            ResumeLayout(false);
        }
    }
}
