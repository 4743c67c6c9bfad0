/*
 * Formats a byte count as a readable size string for WPF bindings, picking the largest binary unit
 * (a power of 1024) that the value reaches and dividing by it. Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    [ValueConversion(typeof(long), typeof(string))]
    public class FileSizeConverter : IValueConverter
    {
        private class FormatDivisor
        {
            public FormatDivisor(string format, double divisor)
            {
                Format = format;
                Divisor = divisor;
            }

            public string Format { get; }

            public double Divisor { get; }
        }

        private const double kilo = 1024;

        /// <summary>
        /// Each entry pairs a unit label with its divisor; only the Bytes entry lacks the
        /// one-decimal ###.# pattern.
        /// </summary>
        private readonly FormatDivisor[] formatDivisors = new[]
                                                              {
                                                                  new FormatDivisor("{0} Bytes", Math.Pow(1024, 0)),
                                                                  new FormatDivisor("{0:###.#} KB", Math.Pow(1024, 1)),
                                                                  new FormatDivisor("{0:###.#} MB", Math.Pow(1024, 2)),
                                                                  new FormatDivisor("{0:###.#} GB", Math.Pow(1024, 3)),
                                                                  new FormatDivisor("{0:###.#} TB", Math.Pow(1024, 4)),
                                                                  new FormatDivisor("{0:###.#} PB", Math.Pow(1024, 5)),
                                                                  new FormatDivisor("{0:###.#} EB", Math.Pow(1024, 6)),
                                                              };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long sizeInBytes;
            // Any value whose text parses as a long is accepted, so numeric strings work; null or
            // unparsable text, such as a fractional number, yields an empty string.
            if (value == null || !long.TryParse(value.ToString(), out sizeInBytes))
            {
                return string.Empty;
            }

            // With the divisors sorted largest first, the first one not above the size is chosen;
            // for 1536 that is 1024, giving 1.5 and "1.5 KB". Zero and negative sizes use Bytes,
            // so -5 gives "-5 Bytes".
            var formatDivisor = sizeInBytes > 0
                                    ? formatDivisors.OrderByDescending(x => x.Divisor).FirstOrDefault(x => sizeInBytes >= x.Divisor)
                                    : formatDivisors.First();

            var size = sizeInBytes / formatDivisor.Divisor;
            return string.Format(culture, formatDivisor.Format, size);

        }

        /// <summary>
        /// Convenience overload for calling from code; the invariant culture keeps the decimal
        /// separator a dot whatever the current culture.
        /// </summary>
        public object Convert(object value, Type targetType)
        {
            return this.Convert(value, targetType, null, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
