/*
 * Maps a bool binding value to one of two configurable brushes, and maps those brushes back to a
 * bool, so one instance can work in either binding direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(SolidColorBrush))]
    public class BoolToBrushConverter : IValueConverter
    {
        public SolidColorBrush TrueValue { get; set; }
        public SolidColorBrush FalseValue { get; set; }

        /// <summary>
        /// With both brushes left at Transparent, either value renders nothing visible.
        /// </summary>
        public BoolToBrushConverter()
        {
            // set defaults
            TrueValue = Brushes.Transparent;
            FalseValue = Brushes.Transparent;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return null;

            return (bool)value == false ? FalseValue : TrueValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TrueValue is tested first, so with the shared Transparent defaults a Transparent
            // brush converts back to true.
            if (Equals(value, TrueValue))
                return true;
            if (Equals(value, FalseValue))
                return false;

            return null;
        }
    }
}
