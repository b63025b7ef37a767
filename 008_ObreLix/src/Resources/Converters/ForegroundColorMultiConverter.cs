/*
 * Chooses a brush by comparing a string with the name of an ArithmeticOperator value. It returns
 * SameValueBrushColor on a match and DifferentValueBrushColor otherwise, including when there are
 * not exactly two values or the second one is null or unset.
 */
using ObreLix.Models.Enum;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace ObreLix.Resources.Converters
{
    public class ForegroundColorMultiConverter : IMultiValueConverter
    {
        public SolidColorBrush SameValueBrushColor { get; set; }
        public SolidColorBrush DifferentValueBrushColor { get; set; }



        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() == 2 && values.Last() != null && values.Last() != DependencyProperty.UnsetValue)
            {
                var measuredValue = values.First() as string;
                // Enum.GetName yields null for an undefined value, which then matches only a first
                // value that is not a string.
                var templateValue = Enum.GetName(typeof(ArithmeticOperator), values.Last());
                if (measuredValue == templateValue)
                    return SameValueBrushColor;
            }

            return DifferentValueBrushColor;
        }


        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
