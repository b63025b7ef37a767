/*
 * Maps a boolean open state to a chevron glyph: true gives ChevronUp, while false, null or any
 * non-bool value gives ChevronDown.
 */
using IxdeLia.Wpf.Common.Extensions;
using System;
using System.Globalization;
using System.Windows.Data;


namespace ObreLix.Resources.Converters
{
    [ValueConversion(typeof(decimal), typeof(string))]
    public class SearchBoxOpenGlyphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return IconGlyph.ChevronUp;
            }
            return IconGlyph.ChevronDown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back returns ChevronDown whatever value comes in.
            return IconGlyph.ChevronDown;
        }
    }
}
