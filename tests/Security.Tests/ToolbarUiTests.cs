/*
 * Exercises toolbar UI logic that runs without WPF: property-change notification and cached
 * computed properties, resource text lookup, byte-size formatting, tracking summaries, spin
 * commands and the command base classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// What the panes and dialogs rest on that runs without WPF: the view-model store, the texts,
    /// sizes and commands.
    /// </summary>
    public class ToolbarUiTests
    {
        /// <summary>
        /// The returned list fills as events fire, and the subscription stays for the view model's
        /// lifetime.
        /// </summary>
        static List<string> Changes(INotifyPropertyChanged vm)
        {
            var changes = new List<string>();
            vm.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            return changes;
        }

        [Fact]
        public void ViewModel_ReactsToChangesAndRecomputesOnlyWhenADependencyChanges()
        {
            var options = new MailOptions();
            Assert.Null(options.ExpiryDate);
            options.IsExpirySet = true;
            // Turning expiry on fills a default of 30 days from today at 17:00.
            Assert.Equal(DateTime.Now.AddDays(30).Date.AddHours(17), options.ExpiryDate);

            var changes = Changes(options);
            var off = options.IsConfidentialTooltipHeader;
            // The same instance on a second read shows the header is cached rather than rebuilt on
            // each get.
            Assert.Same(off, options.IsConfidentialTooltipHeader);
            options.IsFYEO = true;
            // IsFYEO is not a dependency of the header, so no change is raised for it.
            Assert.DoesNotContain("IsConfidentialTooltipHeader", changes);
            options.IsConfidential = true;
            Assert.Contains("IsConfidentialTooltipHeader", changes);
            Assert.NotEqual(off, options.IsConfidentialTooltipHeader);
        }

        [Fact]
        public void Resources_IgnoreCaseTakeTheRichFormAndFillKeyArguments()
        {
            var texts = SecMsgResources.Instance;
            var key = SecMsgResourceKey.Pellemex.Tooltips.TRACKING.REVIEWED.TITLE;
            var text = texts[key];
            Assert.NotEqual(key, text);
            // Lookup ignores case, and a leading "*" resolves to the same text for this key.
            Assert.Equal(text, texts[key.ToLowerInvariant()]);
            Assert.Equal(text, texts["*" + key]);
            // GetString formats the key pattern with its arguments before the lookup, giving the
            // same key in lower case.
            Assert.Equal(text, texts.GetString("pellemex.tooltips.tracking.{0}.title", "reviewed"));
            // An unknown key comes back unchanged instead of throwing.
            Assert.Equal("No.Such.Key", texts["No.Such.Key"]);
        }

        [Fact]
        public void ByteSize_PicksTheLargestUnitReachedAndShowsNaForNegative()
        {
            // 1536 is 1.5 × 1024, so kilobytes are used; 500 stays in bytes, and a negative size
            // gives the NA text.
            Assert.Equal("1.5 " + SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Units.kB], ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(1536));
            Assert.Equal("500 " + SecMsgResources.Instance[SecMsgResourceKey.Pellemex.Units.BYTES], ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(500));
            Assert.Equal(SecMsgResources.Instance["NA"], ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(-1));
        }

        [Fact]
        public void TrackingSummary_CountsTheItemsThatOccurredAndTruncatesTheExactPercentage()
        {
            var items = new List<TrackingActionSummaryItem>();
            for (int i = 0; i < 50; i++)
                items.Add(new TrackingActionSummaryItem("Reader " + i, DateTime.Now, i < 29));
            var summary = new TrackingActionSummary("Read", items);
            Assert.Equal("Read 29/50", summary.Title);
            Assert.Equal(58, summary.ActionedPercentage);
        }

        [Fact]
        public void IncrementCommand_WrapsWithinItsRange()
        {
            // From 12:59, one hour up gives 1 and one minute up gives 0, so both values wrap; a
            // minute down from 0 then wraps back to 59.
            var vm = new ExpiryDateViewModel(new DateTime(2027, 3, 4, 12, 59, 0));
            vm.IncHourCmd.Execute(null);
            vm.IncMinuteCmd.Execute(null);
            Assert.Equal(1, vm.Hour);
            Assert.Equal(0, vm.Minute);
            vm.DecMinuteCmd.Execute(null);
            Assert.Equal(59, vm.Minute);
        }

        class FailingCommand : BasicCommand
        {
            public override void OnExecute(object parameter) => throw new InvalidOperationException("broken");
        }

        class SlowCommand : AsyncCommand
        {
            public int Runs;
            /// <summary>
            /// Holds the first run open so the test can watch the command while it is still
            /// executing.
            /// </summary>
            public TaskCompletionSource<bool> Gate = new TaskCompletionSource<bool>();

            public override async Task OnExecuteAsync(object parameter)
            {
                Runs++;
                await Gate.Task;
            }
        }

        [Fact]
        public async Task Commands_ReportErrorsLockWhileRunningAndRunTogether()
        {
            Exception reported = null;
            EventHandler<ThreadExceptionEventArgs> onError = (s, e) => reported = e.Exception;
            BasicCommand.Error += onError;
            try
            {
                new FailingCommand().Execute(null);
            }
            finally
            {
                // Error is static, so the handler is removed in finally to keep it out of other
                // tests.
                BasicCommand.Error -= onError;
            }
            Assert.Equal("broken", reported?.Message);

            var slow = new SlowCommand { LockWhenExecuting = true };
            var first = slow.ExecuteAsync(null);
            // While the first run waits on Gate, the lock makes CanExecute false.
            Assert.False(slow.CanExecute(null));
            // This second call completes without running the body, because Runs is still 1
            // afterwards.
            await slow.ExecuteAsync(null);
            slow.Gate.SetResult(true);
            await first;
            Assert.Equal(1, slow.Runs);
            // Once the lock is free, a false BeforeExecuteFunc still keeps the body from running.
            slow.BeforeExecuteFunc = () => false;
            await slow.ExecuteAsync(null);
            Assert.Equal(1, slow.Runs);

            var ran = new List<int>();
            // The composite runs its children in the order they were added.
            new CompositeCommand { new ActionCommand(() => ran.Add(1)), new SimpleCommand(() => ran.Add(2)) }.Execute(null);
            Assert.Equal(new[] { 1, 2 }, ran);
        }
    }
}
