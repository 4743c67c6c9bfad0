using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using torvelia.Client.ToolbarUi.Dialogs.WPF;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Pane page standing for a document preview: the preview and signing run in
    /// <see cref="ReviewAndSignForm"/>, and the page executes CloseCommand when that window closes.
    /// </summary>
    public partial class ReviewAndSignPage : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ReviewAndSignPage()
        {
            this.InitializeComponent();
        }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Queues the preview on the page's dispatcher, so it opens after the caller has pushed the
        /// page and set CloseCommand. onSigned runs when the document reports 'esignature:signed';
        /// ReviewAndSignForm reports no decline, so onDeclined is not called from here.
        /// </summary>
        /// <param name="url">Preview URL</param>
        /// <param name="cacheId">Name of the browser engine (its cache)</param>
        /// <param name="title">Document name shown in the window title</param>
        /// <param name="isSigned">False adds "and sign" to the title</param>
        public void Start(string url, string cacheId, string title, bool? isSigned, Func<Task> onSigned, Func<Task> onDeclined)
        {
            Action signed = null;
            if (onSigned != null)
            {
                signed = () => onSigned();
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ReviewAndSignForm.ShowModal(url, cacheId, title, isSigned, signed);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Review and sign failed.");
                }

                try
                {
                    this.CloseCommand?.Execute(null);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Closing the review and sign page failed.");
                }
            }));
        }
    }
}
