/*
 * Helpers that raise .NET event delegates without a null check at each call site, and that connect
 * ICommand objects to Add-in Express ribbon button clicks.
 */
using AddinExpress.MSO;
using System;
using System.Windows.Input;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class EventHandlingExtension
    {
        /// <summary>
        /// Does nothing when no handler is subscribed. Because the delegate arrives as a parameter,
        /// the null test and the call use the same delegate.
        /// </summary>
        public static void RaiseEvent(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public static void RaiseEvent<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Adds a new handler on each call, so assigning twice runs the command twice per click.
        /// Execute always receives a null parameter.
        /// </summary>
        public static void AssignCommand(this ADXRibbonButton rb, ICommand command)
        {
            rb.OnClick += new ADXRibbonOnAction_EventHandler((sender, control, pressed) => { command.Execute(null); });
        }

        /// <summary>
        /// Builds the same click handler without attaching it, for callers that subscribe it
        /// themselves.
        /// </summary>
        public static ADXRibbonOnAction_EventHandler AsHandler(this ICommand command)
        {
            return new ADXRibbonOnAction_EventHandler((sender, control, pressed) => { command.Execute(null); });
        }
    }
}
