using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews
{
    /// <summary>
    /// Root of the reading and compose pane. Its DataContext is the slip (the
    /// <see cref="SecureMessageViewModel"/> of the mail shown), which the pane modules inherit;
    /// PelleMexStateChanged reports the slip's State when a slip is assigned and each time its
    /// State changes.
    /// </summary>
    public partial class ReadingPelleMex : UserControl, IDisposable
    {
        private SecureMessageViewModel slip;

        public event EventHandler<PelleMexStateChangedArgs> PelleMexStateChanged;

        public ReadingPelleMex()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The slip shown, or a new empty one while none has been assigned.
        /// </summary>
        public SecureMessageViewModel GetSlip()
        {
            return this.slip ?? new SecureMessageViewModel();
        }

        /// <summary>
        /// Shows the slip: it becomes the DataContext, and its State is followed instead of the
        /// previous slip's.
        /// </summary>
        public void AssignDataContext(SecureMessageViewModel newSlip)
        {
            this.Detach();
            this.slip = newSlip;
            if (this.slip != null)
            {
                this.slip.PropertyChanged += this.Slip_PropertyChanged;
            }
            this.DataContext = this.slip;
            if (this.slip != null)
            {
                this.PelleMexStateChanged?.Invoke(this, new PelleMexStateChangedArgs(this.slip.State));
            }
        }

        /// <summary>
        /// Stops following the slip; the slip itself belongs to the caller and is not disposed.
        /// </summary>
        public void Dispose()
        {
            this.Detach();
            this.slip = null;
        }

        private void Detach()
        {
            if (this.slip != null)
            {
                this.slip.PropertyChanged -= this.Slip_PropertyChanged;
            }
        }

        private void Slip_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SecureMessageViewModel.State))
            {
                this.PelleMexStateChanged?.Invoke(this, new PelleMexStateChangedArgs(((SecureMessageViewModel)sender).State));
            }
        }
    }
}
