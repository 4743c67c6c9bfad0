using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using torvelia.Client.ToolbarUi.Resources;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// Summary of a category of actions, typically a read confirmation or an eSignature.
    /// </summary>
    public class TrackingActionSummary : ViewModelBase
    {
        /// <summary>
        /// Flag indicating if the items are expanded.
        /// </summary>
        public bool IsExpanded { get => Get<bool>();
            set => this.Set(value); }

        /// <summary>
        /// The title of the summary (e.g. Read Confirmation line + stats).
        /// </summary>
        public string Title
        {
            get { return Get(() => Title); }
            set { Set(value, () => Title); }
        }

        /// <summary>
        /// The item details.
        /// </summary>
        public ObservableCollection<TrackingActionSummaryItem> Items { get; private set; }

        /// <summary>
        /// The percentage of actions that have occurred.
        /// </summary>
        public int ActionedPercentage
        {
            get { return Get(() => ActionedPercentage); }
            set { Set(value, () => ActionedPercentage); }
        }

        /// <summary>
        /// The ratio of actions that have occurred.
        /// </summary>
        public double ActionedRatio
        {
            get { return Get(() => ActionedRatio); }
            set { Set(value, () => ActionedRatio); }
        }

        /// <summary>
        /// Creates a new summary.
        /// </summary>
        public TrackingActionSummary(string title, IEnumerable<TrackingActionSummaryItem> items = null)
        {
            // The items are copied into a list once so the counts below are taken from one fixed
            // snapshot, even if the sequence passed in yields different results when enumerated
            // again.
            var list = items?.ToList() ?? new List<TrackingActionSummaryItem>();
            Items = new ObservableCollection<TrackingActionSummaryItem>();

            // The original sequence is enumerated a second time to fill Items; a null sequence
            // leaves Items empty.
            if (items != null)
            {
                foreach (var i in items)
                {
                    Items.Add(i);
                }
            }

            int completeCount = list.Count(tasi => tasi.HasOccurred);
            int totalCount = list.Count;

            // For example a title of "Read" with 2 of 3 items occurred gives "Read 2/3".
            Title = string.Format("{0} {1}/{2}", title, completeCount, totalCount);
            // An empty or null item list would divide zero by zero, so the ratio and percentage
            // are set to zero here while the title still reads "title 0/0".
            if (totalCount == 0)
            {
                ActionedRatio = 0;
                ActionedPercentage = 0;
                return;
            }

            ActionedRatio = (Convert.ToDouble(completeCount)/Convert.ToDouble(totalCount));
            // Truncates rather than rounds, so 2 of 3 gives a ratio near 0.667 but 66, and the
            // percentage reaches 100 only when every item has occurred.
            ActionedPercentage = (int)(100L * completeCount / totalCount);
        }
    }
}
