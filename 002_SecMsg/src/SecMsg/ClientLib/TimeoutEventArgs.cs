/*
 * Retry starts false and stays false unless a handler sets it.
 */
using System;

namespace SecMsg.ClientLib
{
    public class TimeoutEventArgs : EventArgs
    {
        public bool Retry { get; set; }

        public TimeoutEventArgs()
        {
            Retry = false;
        }
    }
}
