/*
 * Checks how StartOptions.Parse maps the add-in's command-line flags onto its properties.
 */
using SecMsg.QueueMonitor;
using Xunit;

namespace Security.Tests
{
    public class QueueMonitorTests
    {
        [Fact]
        public void StartOptions_ReadTheAddinsCommandLine()
        {
            var options = StartOptions.Parse(new[] { "runall-toolbar", "-stop-all", "-op=secmsg-queue-1-r", "-ip=secmsg-queue-1-w" });
            Assert.True(options.RunAll);
            Assert.True(options.StopAll);
            // The value after -op lands in WritePipe and the value after -ip in ReadPipe.
            Assert.Equal("secmsg-queue-1-r", options.WritePipe);
            Assert.Equal("secmsg-queue-1-w", options.ReadPipe);

            var again = StartOptions.Parse(new[] { "runall-toolbar", "-op=a", "-ip=b" });
            // Leaving out -stop-all leaves StopAll false.
            Assert.False(again.StopAll);
        }
    }
}
