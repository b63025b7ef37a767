/*
 * Turns a bound container width (values[2]) into a rounded width, cutting it down when two decimal
 * amounts together print more than 20 characters.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Globalization;
using System.Windows.Data;


namespace ObreLix.Resources.Converters
{
    public class EllipsisFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // "Description" skips the length check and converts values[2] from whatever type
                // it holds.
                if( parameter as string == "Description")
                {
                    return Math.Round(System.Convert.ToDouble(values[2]), 0);
                }

                if (values[0] is decimal actualDecimal &&
                    values[1] is decimal bookValueDecimal &&
                    values[2] is double containerWidth)
                {
                    // Example: two amounts of 13 characters each total 26, so a width of 400 gives
                    // 100 for "ActualAmount", 240 for "Deviation" and 400 for any other parameter.
                    var totalValLength = actualDecimal.ToString().Length + bookValueDecimal.ToString().Length;
                    var actualResult = totalValLength > 20 && parameter as string == "ActualAmount"
                        ? Math.Round(containerWidth * 0.25, 0)
                        : totalValLength > 20 && parameter as string == "Deviation"
                            ? Math.Round(containerWidth * 0.6, 0)
                            : Math.Round(containerWidth, 0);
                    return actualResult;
                }
            }
            catch (Exception )
            {

            }

            // Ensure that values[2] is a double
            if (values[2] is double frameworkElementWidth)
            {
                return Math.Round(frameworkElementWidth, 0);
            }

            // Default return value if values[2] is not a double
            return 0;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
