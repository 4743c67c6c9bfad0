/*
 * Keeps recent rendered log lines in memory for GetLogs, tagging each with its event timestamp and
 * tracking the total character count so that each write can drop the oldest entries.
 */
namespace NLog.Targets
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using NLog.Layouts;

    [Target("LimitedMemory")]
    public sealed class LimitedMemoryTarget : TargetWithLayout
    {
        long length;

        ConcurrentQueue<Tuple<DateTime, string>> logs = new ConcurrentQueue<Tuple<DateTime, string>>();

        public LimitedMemoryTarget()
            : base()
        {
        }

        public System.Collections.Generic.IEnumerable<string> GetLogs()
            => logs.Select(l => l.Item2);
 
        public TimeSpan MaxAge { get; set; }

        public long MaxLength { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var now = DateTime.Now;

            var item = Layout.Render(logEvent);

            logs.Enqueue(Tuple.Create(logEvent.TimeStamp, item));
            Interlocked.Add(ref length, item.Length);

            // remove old
            while (logs.Count > 0 &&
                (logs.TryPeek(out var l) && now.Subtract(l.Item1) > MaxAge || length > MaxLength)) {
                // The loop test reads as (oldest entry is older than MaxAge) or (total over
                // MaxLength); e.g. with MaxLength 100, lines of 60 then 50 characters total 110,
                // so the 60 one is dequeued, leaving 50.
                if (logs.TryDequeue(out l)) {
                    Interlocked.Add(ref length, -l.Item2.Length);
                }
            }
        }
    }
}
