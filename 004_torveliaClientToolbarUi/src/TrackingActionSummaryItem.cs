using System;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// An item status for any tracking action.
    /// </summary>
    public class TrackingActionSummaryItem : ViewModelBase
    {
        /// <summary>
        /// The recipient's name.
        /// </summary>
        public string Name
        {
            get { return Get(() => Name); }
            set { Set(value, () => Name); }
        }

        /// <summary>
        /// The date/time of the confirmation.
        /// </summary>
        public DateTime? When
        {
            get { return Get<DateTime?>(); }
            set { Set(value, () => When); }
        }

        /// <summary>
        /// Flag indicating if the tracking event has happened.
        /// </summary>
        public bool HasOccurred
        {
            get { return Get<bool>(); }
            set { Set(value, () => HasOccurred); }
        }

        /// <summary>
        /// The time is passed as a non-null value, so When is never null for items made through
        /// this constructor.
        /// </summary>
        public TrackingActionSummaryItem(string name, DateTime @when, bool hasOccurred)
        {
            Name = name;
            When = when;
            // HasOccurred is what TrackingActionSummary counts to build its completed total and
            // percentage.
            HasOccurred = hasOccurred;
        }
    }
}
