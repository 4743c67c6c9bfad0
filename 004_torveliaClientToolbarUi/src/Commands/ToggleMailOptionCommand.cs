/*
 * Flips one true/false option of a secure message, then raises AfterToggle with the message's view
 * model. The command stores no value of its own: getValue and setValue, both supplied by the
 * caller, read and write the option wherever it lives. FeatureType only labels which option this
 * instance handles.
 */
using System;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.Commands
{
    /// <summary>
    /// Turns one option of a message on or off; AfterToggle follows each change.
    /// </summary>
    public class ToggleMailOptionCommand : BasicCommand
    {
        public enum ToggleMailOptionFeatureType
        {
            Forward,
            Reply,
            Fyeo,
            Confidential,
            Tracking,
            ShareTracking,
            MessageExpiry
        }

        public class AfterToggleEventArgs : EventArgs
        {
            public SecureMessageViewModel Message { get; set; }
        }

        private readonly Func<bool> getValue;
        private readonly Action<bool> setValue;

        public ToggleMailOptionCommand(Func<bool> getValue, Action<bool> setValue, SecureMessageViewModel vm, ToggleMailOptionFeatureType featureType)
        {
            this.getValue = getValue;
            this.setValue = setValue;
            Message = vm;
            FeatureType = featureType;
        }

        public SecureMessageViewModel Message { get; private set; }

        public ToggleMailOptionFeatureType FeatureType { get; private set; }

        public event EventHandler<AfterToggleEventArgs> AfterToggle;

        public override void OnExecute(object parameter)
        {
            // Reads and then writes through the caller's delegates. If setValue does not change
            // what getValue returns, the command has no visible effect.
            setValue(!getValue());
            // Raised after every execution, whether or not the value actually changed. With no
            // subscribers, the null-conditional call does nothing.
            AfterToggle?.Invoke(this, new AfterToggleEventArgs { Message = Message });
        }
    }
}
