/*
 * Turns an int count into one of two configurable Visibility values, and hands a value being
 * converted back through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Converters
{
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class CountVisibilityConverter : IValueConverter
    {
        public Visibility GreaterThanZeroValue { get; set; }
        public Visibility ZeroOrLessValue { get; set; }

        public CountVisibilityConverter()
        {
            // set defaults
            GreaterThanZeroValue = Visibility.Visible;
            ZeroOrLessValue = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int above zero picks GreaterThanZeroValue. 0, -3, null and a boxed long
            // 5 all fall through to ZeroOrLessValue, so with the defaults 3 shows the element and
            // 0 collapses it.
            if (value is int)
            {
                var intValue = (int)value;
                if (intValue > 0)
                    return GreaterThanZeroValue;
            }
            return ZeroOrLessValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
