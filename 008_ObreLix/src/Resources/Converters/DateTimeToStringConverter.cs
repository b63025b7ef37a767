/*
 * Formats a DateTime for one-way display bindings: a date of today or yesterday reads as that day
 * plus a 24-hour time, and any other date, past or future, reads as a long month, day and year
 * string.
 */
using System;
using System.Windows.Data;

namespace ObreLix.Resources.Converters
{
    [ValueConversion(typeof(DateTime), typeof(String))]    
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so the binding must supply a DateTime.
            var dateTime = (DateTime)value;
            string dateString;

            if (dateTime.Date == DateTime.Today)
            {
                dateString = $"Today, {dateTime:HH:mm}";
            }
            else if (dateTime.Date == DateTime.Today.AddDays(-1))
            {
                dateString = $"Yesterday, {dateTime:HH:mm}";
            }
            else
            {
                dateString = dateTime.ToString("MMMM dd, yyyy");
            }

            return dateString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null because the converter only formats and never parses text back.
            return null;
        }
    }
}
