/*
 * Compares two bound TickmarkStampInfo values and returns EqualBrush only when their Name, Text
 * and Status all match; otherwise it returns NotEqualBrush.
 */
using ObreLix.Models;
using QualeZo.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace ObreLix.Resources.Converters
{
    [ValueConversion(typeof(TickmarkStampInfo), typeof(SolidColorBrush))]
    public class StampEqualityToBrushConverter : IMultiValueConverter
    {
        public SolidColorBrush EqualBrush { get; set; }
        public SolidColorBrush NotEqualBrush { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
            {
                // A binding with any other number of values throws instead of falling back to a
                // brush.
                throw new ArgumentException("Expecting 2 values to be passed into the converter.");
            }

            // A missing or unresolved value on either side counts as a mismatch, so NotEqualBrush
            // shows while either binding is still unset.
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue ||
                values[1] == null || values[1] == DependencyProperty.UnsetValue)
            {
                return NotEqualBrush;
            }

            // Direct casts, so a value of any other type throws InvalidCastException.
            var caseTickmarkInfo = (TickmarkStampInfo)values[0];
            var mappedTickmarkInfo = (TickmarkStampInfo)values[1];

            if (caseTickmarkInfo.Name != mappedTickmarkInfo.Name ||
                caseTickmarkInfo.Text != mappedTickmarkInfo.Text ||
                caseTickmarkInfo.Status != mappedTickmarkInfo.Status)
            {
                return NotEqualBrush;
            }

            return EqualBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
