/*
 * Maps a string to Visibility: null or empty gives EmptyStringValue and anything else gives
 * NonEmptyStringValue, which default to Collapsed and Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Converters
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        public Visibility EmptyStringValue { get; set; }
        public Visibility NonEmptyStringValue { get; set; }

        public EmptyStringToVisibilityConverter()
        {
            EmptyStringValue = Visibility.Collapsed;
            NonEmptyStringValue = Visibility.Visible;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value, e.g. a number, becomes null through the as cast and counts as
            // empty, while a string of spaces counts as non-empty.
            if (string.IsNullOrEmpty(value as string))
            {
                return EmptyStringValue;
            }

            return NonEmptyStringValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
