/*
 * Holds what a dialog shows about a sent message's tracking record: the tracking number, portal
 * name, status text, date and a QR code image. Values are stored through the base class's keyed
 * Get and Set. Unset values read as an empty Guid, the default DateTime or null. At design time
 * the constructor fills sample values. The copy and cancel commands are plain auto-properties
 * assigned by the caller.
 */
using torvelia.Client.ToolbarUi.Commands;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Newtonsoft.Json;
using System;
using System.Windows.Media;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class MessageTrackingNumberViewModel : ViewModelBase
    {
        #region Constructors (1) 

        public MessageTrackingNumberViewModel()
        {
            if (IsInDesignModeStatic)
            {
                PortalName = "PelleMex Secure Email - USA";
                // A fresh Guid on each design-time construction, so the sample number changes
                // every time the designer rebuilds the view.
                TrackingNumber = Guid.NewGuid();
                Date = DateTime.Now;
                Status = "Active";
            }
        }

        #endregion Constructors 

        #region Properties (6) 

        public Guid TrackingNumber
        {
            get { return Get<Guid>(default(Guid), "TrackingNumber"); }
            set { Set(value, "TrackingNumber"); }
        }

        public string PortalName
        {
            get { return Get<string>(null, "PortalName"); }
            set { Set(value, "PortalName"); }
        }

        public string Status
        {
            get { return Get<string>(null, "Status"); }
            set { Set(value, "Status"); }
        }

        public DateTime Date
        {
            get { return Get<DateTime>(default(DateTime), "Date"); }
            set { Set(value, "Date"); }
        }

        /// <summary>
        /// Stays null until the caller supplies an image; no code here generates it from
        /// TrackingNumber.
        /// </summary>
        public ImageSource QrCodeImageSource
        {
            get { return Get<ImageSource>(null, "QrCodeImageSource"); }
            set { Set(value, "QrCodeImageSource"); }
        }

        public System.Windows.Input.ICommand CopyToClipboardCommand { get; set; }
        public System.Windows.Input.ICommand CancelCommand { get; set; }

        #endregion Properties 
    }
}
