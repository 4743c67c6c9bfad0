/*
 * Holds bindable display values for a tracking grid control: the current participant name, a time
 * text, an icon and a message, along with row and col fields.
 */
using System.Windows.Media;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class TrackingGridControlViewModel : ViewModelBase {

        //--------------------------------------------------------------------------------
        // Declarations
        //--------------------------------------------------------------------------------
        #region Declarations

        public int row = -1;
        /// <summary>
        /// row and col are plain public fields that start at -1. Assigning them bypasses the base
        /// class Set that the properties below use, so no property-change notification can come
        /// from them.
        /// </summary>
        public int col = -1;

        #endregion

        //--------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------
        #region Properties

        public string CurrentParticipantName {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string CurrentWhen {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public ImageSource CurrentIcon {
            get { return Get<ImageSource>(); }
            set { Set(value); }
        }

        public string Message {
            get { return Get<string>(); }
            set { Set(value); }
        }

        #endregion

        //--------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------
        #region Constructors

        public TrackingGridControlViewModel() {
        }

        #endregion
    }
}
