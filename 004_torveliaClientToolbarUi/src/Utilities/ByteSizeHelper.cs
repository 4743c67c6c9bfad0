/*
 * Turns a byte count into display text. FormatBytes picks the largest binary unit the count
 * reaches, ConvertBytesToNumber divides and rounds to two places, and ConvertSizeToString formats
 * the number and appends the localized unit label found through the enum's description.
 * GetValueWithSizeUnitInBestSuitedUnitForValue chains these steps, and negative counts end in the
 * NA label.
 */
using torvelia.Client.ToolbarUi.Enums;
using NLog;
using System;
using torvelia.Client.ToolbarUi.Resources;

namespace torvelia.Client.ToolbarUi.Utilities {
    public struct SizeWithUnits {
        public double Size { get; set; }
        public SizeUnit Units { get; set; }
    }
    public static class ByteSizeHelper {
        /// <summary>
        /// The thresholds are powers of 1024, so 1023 stays in bytes and 1536 becomes 1.5 kB. For
        /// example, 5,242,880 is below 1073741824 and comes out as 5 MB. Any negative input gives
        /// Units NA with Size left at 0.
        /// </summary>
        public static SizeWithUnits FormatBytes(long sizeInBytes) {
            if (sizeInBytes > -1) {
                SizeUnit units;

                if (sizeInBytes < 1024) {
                    units = SizeUnit.bytes;
                } else if (sizeInBytes < 1048576) {
                    units = SizeUnit.kB;
                } else if (sizeInBytes < 1073741824) {
                    units = SizeUnit.MB;
                }else {
                    units = SizeUnit.GB;
                }
                var size = ConvertBytesToNumber(sizeInBytes, units);
                return new SizeWithUnits { Size = size, Units = units };
            } else {
                return new SizeWithUnits { Units = SizeUnit.NA };
            }
        }

        /// <summary>
        /// A negative value replaces the given unit with NA, and NA returns only the localized
        /// label with no number. Otherwise the number is printed with up to two decimals and
        /// trailing zeros are dropped, so 1.50 kB becomes "1.5" followed by the kB label.
        /// </summary>
        public static string ConvertSizeToString(double value, SizeUnit sizeUnit) {
            if (value < 0) {
                sizeUnit = SizeUnit.NA;
            }

            string identifier = EnumHelper.GetEnumDescription(sizeUnit);
            if (sizeUnit == SizeUnit.NA) {
                return SecMsgResources.Instance[identifier];
            }
            return string.Format("{0} {1}", String.Format("{0:0.##}", value), SecMsgResources.Instance[identifier]);
        }

        /// <summary>
        /// Converts bytes to a given target size. The converted size is returned as double.
        /// </summary>
        /// <param name="byteValue">Bytes to convert.</param>
        /// <param name="requestedSizeUnit">Target unit for converted byte.</param>
        /// <returns></returns>
        public static double ConvertBytesToNumber(long byteValue, SizeUnit requestedSizeUnit) {
            double convertedData = byteValue;
            int decimalPlaces = 2;

            // Only the four real units are handled, and NA or any other value throws. FormatBytes
            // never passes NA here.
            switch (requestedSizeUnit) {
                case SizeUnit.kB:
                    convertedData = Math.Round(Convert.ToDouble(byteValue) / 1024, decimalPlaces);
                    break;
                case SizeUnit.MB:
                    convertedData = Math.Round(Convert.ToDouble(byteValue) / (1024 * 1024), decimalPlaces);
                    break;
                case SizeUnit.GB:
                    // 1024 * 1024 * 1024 is 1073741824, which still fits in an int, so this
                    // divisor does not overflow.
                    convertedData = Math.Round(Convert.ToDouble(byteValue) / (1024 * 1024 * 1024), decimalPlaces);
                    break;
                case SizeUnit.bytes:
                    convertedData = byteValue;
                    break;
                default:
                    throw new ArgumentException(string.Format("Not supported size unit: {0}", requestedSizeUnit));
            }
            return convertedData;
        }

        /// <summary>
        /// Converts an input bytes value in the updated value + size unit that fits the bytes in the least worse conversion ratio.
        /// </summary>
        /// <param name="sizeInBytes">Input Bytes</param>
        /// <returns></returns>
        public static string GetValueWithSizeUnitInBestSuitedUnitForValue(long sizeInBytes) {
            var formattedSize = ByteSizeHelper.FormatBytes(sizeInBytes);
            return ConvertSizeToString(formattedSize.Size, formattedSize.Units);
        }
    }
}
