using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Gives Match when the bound value equals the chosen value and NoMatch otherwise. The chosen
    /// value is the ConverterParameter when one is given (text is converted to TValue, so an enum
    /// member can be named in XAML), else Value. XAML needs a closed subclass, such as one over
    /// an enum and Visibility.
    /// </summary>
    public class UniversalSingleValueConverter<TValue, TTarget> : IValueConverter
    {
        public TValue Value { get; set; }

        public TTarget Match { get; set; }

        public TTarget NoMatch { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var expected = parameter == null ? Value : ToValue(parameter);
            return Equals(value, expected) ? Match : NoMatch;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static TValue ToValue(object parameter)
        {
            if (parameter is TValue value)
            {
                return value;
            }
            return (TValue)TypeDescriptor.GetConverter(typeof(TValue)).ConvertFrom(null, CultureInfo.InvariantCulture, parameter);
        }
    }
}
