/*
 * Negates a bool in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing a null value throws NullReferenceException, and a non-bool value throws
            // InvalidCastException.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
