/*
 * Reports whether a string ends with the suffix given as the converter parameter. A non-string
 * value or parameter gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxdeLia.Wpf.CustomControls.ImageView
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class StringEndsWithConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && parameter is string suffix)
            {
                // Uses the culture-sensitive comparison rather than an ordinal one. For example,
                // "photo.png" with ".png" gives true.
                return text.EndsWith(suffix);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value unchanged rather than reversing the test.
            return value;
        }
    }
}
