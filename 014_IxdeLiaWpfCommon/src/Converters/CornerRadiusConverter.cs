/*
 * Copies a CornerRadius with some corners set to zero, chosen by four flags that all default to
 * true; e.g. radius 4 with both bottom flags false gives (4, 4, 0, 0).
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Converters
{
    public class CornerRadiusConverter : IValueConverter
    {
        public bool ApplyTopLeft { private get; set; } = true;
        public bool ApplyTopRight { private get; set; } = true;
        public bool ApplyBottomLeft { private get; set; } = true;
        public bool ApplyBottomRight { private get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CornerRadius cornerRadius)
            {
                // The CornerRadius constructor takes corners clockwise from top-left, so
                // bottom-right comes before bottom-left here.
                return new CornerRadius(
                    ApplyTopLeft ? cornerRadius.TopLeft : 0d,
                    ApplyTopRight ? cornerRadius.TopRight : 0d,
                    ApplyBottomRight ? cornerRadius.BottomRight : 0d,
                    ApplyBottomLeft ? cornerRadius.BottomLeft : 0d);
            }

            // Anything that is not a CornerRadius, null included, gives zero on every corner.
            return default(CornerRadius);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
