using System;
using System.Threading;

namespace SecMsg.ClientLib.Extensions
{
    /// <summary>
    /// Clears the current synchronization context until the returned scope is disposed, which puts
    /// the previous one back.
    /// </summary>
    public static class NoSynchronizationContextScope
    {
        public static IDisposable Enter()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            return new Scope(context);
        }

        private class Scope : IDisposable
        {
            private readonly SynchronizationContext context;

            public Scope(SynchronizationContext context)
            {
                this.context = context;
            }

            public void Dispose()
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
