using System;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Same as ActionCommand; both names are in use.
    /// </summary>
    public class SimpleCommand : ActionCommand
    {
        public SimpleCommand(Action action) : base(action)
        {
        }
    }
}
