/*
 * Formats dates for the pane using the resources' culture and wording. ShortFormat gives a time
 * for today and a date otherwise. ShortFormatWithRemainder adds an "in N units" suffix for future
 * dates, built by GetDifference, which picks the largest whole unit. Units pairs a count with the
 * singular or plural resource text.
 */
using System;
using torvelia.Client.ToolbarUi.Resources;

namespace torvelia.Client.ToolbarUi.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>The time for today ("9:29AM"), else the date ("Mar 4, 2027"), in the resources' culture.</summary>
        public static string ShortFormat(this DateTime date)
        {
            // Compares calendar days against the local today, so any time today, earlier or later,
            // prints as a time.
            return date.ToString(date.Date == DateTime.Today ? "h:mmtt" : "MMM d, yyyy", SecMsgResources.Culture);
        }

        /// <summary>ShortFormat, then the time left until the date when it is ahead ("Mar 4, 2027 (in 3 days)").</summary>
        public static string ShortFormatWithRemainder(this DateTime date)
        {
            var now = DateTime.Now;
            // Past and present dates get no suffix, so GetDifference is never handed a negative
            // span from here.
            if (date <= now)
                return date.ShortFormat();
            return $"{date.ShortFormat()} ({SecMsgResources.Instance[SecMsgResourceKey.Date.FUTURE.IN]} {now.GetDifference(date)})";
        }

        /// <summary>The time from one date to a later one in its largest whole unit, e.g. "3 days".</summary>
        public static string GetDifference(this DateTime from, DateTime to)
        {
            var span = to - from;
            // Whole calendar months, less one when the day of the month has not yet been reached.
            // For example, Jan 31 to Mar 1 gives 0*12 + 3 - 1 - 1 = 1 month.
            var months = (to.Year - from.Year) * 12 + to.Month - from.Month - (to.Day < from.Day ? 1 : 0);
            if (months >= 12)
                return Units(months / 12, SecMsgResourceKey.Date.FUTURE.YEAR, SecMsgResourceKey.Date.FUTURE.YEARS);
            if (months >= 1)
                return Units(months, SecMsgResourceKey.Date.FUTURE.MONTH, SecMsgResourceKey.Date.FUTURE.MONTHS);
            // Weeks start at 14 days, so 10 days reads "10 days" and 20 days reads "2 weeks". The
            // count here is at least 2, so WEEKS serves as both forms.
            if (span.TotalDays >= 14)
                return Units((int)span.TotalDays / 7, SecMsgResourceKey.Date.FUTURE.WEEKS, SecMsgResourceKey.Date.FUTURE.WEEKS);
            if (span.TotalDays >= 1)
                return Units((int)span.TotalDays, SecMsgResourceKey.Date.FUTURE.DAY, SecMsgResourceKey.Date.FUTURE.DAYS);
            if (span.TotalHours >= 1)
                return Units((int)span.TotalHours, SecMsgResourceKey.Date.FUTURE.HOUR, SecMsgResourceKey.Date.FUTURE.HOURS);
            if (span.TotalMinutes >= 1)
                return Units((int)span.TotalMinutes, SecMsgResourceKey.Date.FUTURE.MINUTE, SecMsgResourceKey.Date.FUTURE.MINUTES);
            // Clamped at zero, so a "to" slightly before "from" reads as 0 seconds, using the
            // plural key.
            return Units(Math.Max(0, (int)span.TotalSeconds), SecMsgResourceKey.Date.FUTURE.SECOND, SecMsgResourceKey.Date.FUTURE.SECONDS);
        }

        private static string Units(int count, string one, string many)
        {
            // Only a count of exactly 1 takes the singular key; 0 and anything above 1 take the
            // plural.
            return $"{count} {SecMsgResources.Instance[count == 1 ? one : many]}";
        }
    }
}
