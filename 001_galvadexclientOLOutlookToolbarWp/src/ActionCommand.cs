using System;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Command that runs an action; the parameter is ignored.
    /// </summary>
    public class ActionCommand : BasicCommand
    {
        private readonly Action action;

        public ActionCommand(Action action)
        {
            this.action = action;
        }

        public override void OnExecute(object parameter)
        {
            action();
        }
    }
}
