using System;
using System.Globalization;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Converters
{
    /// <summary>
    /// Turns an IconGlyph into the glyph text held in its Description, for a TextBlock set in the
    /// "Segoe MDL2 Assets" font; any other value gives an empty string.
    /// </summary>
    [ValueConversion(typeof(Extensions.IconGlyph), typeof(string))]
    public class IconGlyphToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Extensions.IconGlyph glyph ? glyph.GetEnumDescription() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
