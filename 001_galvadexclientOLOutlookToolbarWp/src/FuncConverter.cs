/*
 * Wraps a delegate as a one-way value converter, so a lambda can be used where a binding needs an
 * IValueConverter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    public class FuncConverter<TFrom, TTo> : IValueConverter
    {
        private Func<TFrom, TTo> func;

        public FuncConverter(Func<TFrom, TTo> func)
        {
            this.func = func;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values not of type TFrom, including null, return null without calling the delegate.
            return value is TFrom ? this.func((TFrom)value) : null;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
