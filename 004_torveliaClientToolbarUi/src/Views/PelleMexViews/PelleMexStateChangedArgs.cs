using System;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews
{
    /// <summary>
    /// The state the secure pane now shows.
    /// </summary>
    public class PelleMexStateChangedArgs : EventArgs
    {
        public PelleMexStateChangedArgs(PelleMexState state)
        {
            this.State = state;
        }

        public PelleMexState State { get; }
    }
}
