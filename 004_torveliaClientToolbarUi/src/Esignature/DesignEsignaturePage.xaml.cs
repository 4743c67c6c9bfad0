using System;
using System.Windows.Controls;
using System.Windows.Input;
using torvelia.Client.ToolbarUi.Dialogs.WPF;

namespace torvelia.Client.ToolbarUi.Esignature
{
    /// <summary>
    /// Pane page standing for the signature designer: the designer runs in
    /// <see cref="DesignEsignature"/>, and the page executes CloseCommand when that window closes.
    /// </summary>
    public partial class DesignEsignaturePage : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public DesignEsignaturePage()
        {
            this.InitializeComponent();
        }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Queues the designer on the page's dispatcher, so it opens after the caller has pushed
        /// the page and set CloseCommand.
        /// </summary>
        /// <param name="url">Designer URL</param>
        /// <param name="accountKey">Account key naming the browser engine</param>
        /// <param name="docName">Document name shown in the window title</param>
        public void Start(string url, string accountKey, string docName)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    DesignEsignature.ShowModal(url, accountKey, docName);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Signature design failed.");
                }

                try
                {
                    this.CloseCommand?.Execute(null);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Closing the signature design page failed.");
                }
            }));
        }
    }
}
