/*
 * Holds shared logging constants and builds three tab-separated CSV layouts for NLog file targets.
 * They range from a minimal performance layout to a general one with level, exception, stack trace
 * and call site. Each Get method returns a new layout on every call, so one caller can change its
 * layout without touching another's.
 */
using NLog;
using NLog.LayoutRenderers;
using NLog.Layouts;
using System;

namespace SecMsg.ClientLib.Utilities
{
    public class NLogConfiguration
    {
        // The time after which a log target will stop showing in the popup on the bottom right
        public static TimeSpan MemTargetMaxAge = TimeSpan.FromMinutes(30);
        public const bool AutoFlushEnabled = true;
        public const int BatchSize = 200;
        public const int MemTargetMaxLength = 2097152;

        /// <summary>
        /// Time and message only. The date is year-month-day with a 12-hour clock, milliseconds, an
        /// AM/PM marker and the time zone. Hyphens and colons are backslash-escaped inside the date
        /// format, because an unescaped colon would separate renderer options.
        /// </summary>
        public static CsvLayout GetPerfLogFileLayout()
        {
            return new CsvLayout()
            {
                Delimiter = CsvColumnDelimiterMode.Tab,
                Columns = 
                {
                    new CsvColumn("time", @"${date:format=yyyy\-MM\-dd hh\:mm\:ss.fff tt K}"),
                    new CsvColumn("message", @"${message}")
                }
            };
        }

        /// <summary>
        /// Adds the logger name between the time and the message.
        /// </summary>
        public static CsvLayout GetTraceLogFileLayout()
        {
            return new CsvLayout()
            {
                Delimiter = CsvColumnDelimiterMode.Tab,
                Columns =
                {
                    new CsvColumn("time", @"${date:format=yyyy\-MM\-dd hh\:mm\:ss.fff tt K}"),
                    new CsvColumn("logger", "${logger}"),
                    new CsvColumn("message", @"${message}")
                }
            };
        }

        /// <summary>
        /// Exceptions are written with stack trace, message and method, following up to five inner
        /// exceptions in short form. The call site includes the source path and cleans the names of
        /// anonymous delegates and async continuations.
        /// </summary>
        public static CsvLayout GetGeneralLogFileLayout()
        {
            return new CsvLayout()
            {
                Delimiter = CsvColumnDelimiterMode.Tab,
                Columns =
                {
                    new CsvColumn("time", @"${date:format=yyyy\-MM\-dd hh\:mm\:ss.fff tt K}"),
                    new CsvColumn("level", @"${level:upperCase=true}"),
                    new CsvColumn("logger", "${logger}"),
                    new CsvColumn("message", @"${message}"),
                    new CsvColumn("exception", @"${exception:format=StackTrace,message,method:maxInnerExceptionLevel=5:innerFormat=shortType,message,method}"),
                    new CsvColumn("stacktrace", @"${stacktrace:format=DetailedFlat}"),
                    new CsvColumn("callsite", @"${callsite:includeSourcePath=true:cleanNamesOfAnonymousDelegates=true:cleanNamesOfAsyncContinuations=true}"),
                }
            };
        }
    }
}
