/*
 * Rewrites text holding a time or a date in the write culture's short time or short date form. It
 * tries the fixed time patterns first, then general and dotted date parsing. Only text that splits
 * into exactly three digit runs is considered.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace IxdeLia.Index.Processor.Utils
{
    internal class DateTimeFormatter
    {
        private static string[] validTimeFormats =
        {
            "h:mm:ss", "hh:mm:ss", "HH:mm:ss", "H:mm:ss", "hh:mm", "h:mm", "HH:mm", "hh:mm tt", "h:mm tt", "h:mm t"
        };

        internal static bool TryProcessText(string text, out string result, CultureInfo parseCulture,
            CultureInfo writeCulture)
        {
            // Splitting on non-digit runs counts the number groups. "12:30:45" gives three parts,
            // "12:30" gives two and is rejected, and a trailing or leading non-digit adds an empty
            // part, so "12:30 PM" gives three.
            if (Regex.Split(text, @"\D+").Length != 3)
            {
                result = null;
                return false;
            }
            
            if (TryProcessOnlyTime(text, out string time, parseCulture, writeCulture))
            {
                result = time;
                return true;
            }

            if (TryProcessDate(text, out string date, parseCulture, writeCulture))
            {
                result = date;
                return true;
            }

            result = null;
            return false;
        }

        internal static bool TryProcessOnlyTime(string text, out string result, CultureInfo parseCulture,
            CultureInfo writeCulture)
        {
            CultureInfo outputCultureInfo = writeCulture;
            // The AM/PM patterns depend on parseCulture's designators.
            if (DateTime.TryParseExact(text, validTimeFormats, parseCulture, DateTimeStyles.None, out DateTime time))
            {
                result = time.ToString("t", outputCultureInfo);
                return true;
            }

            result = null;
            return false;
        }

        internal static bool TryProcessDate(string text, out string result, CultureInfo parseCulture,
            CultureInfo writeCulture)
        {
            CultureInfo outputCultureInfo = writeCulture;
            // The general parse comes first, and the dotted day-first and month-first patterns are
            // fallbacks; the month-first one is read with writeCulture.
            if (DateTime.TryParse(text, parseCulture, DateTimeStyles.None, out DateTime date) || 
                DateTime.TryParseExact(text, "dd.MM.yyyy", parseCulture, DateTimeStyles.None, out date) ||
                DateTime.TryParseExact(text, "MM.dd.yyyy", writeCulture, DateTimeStyles.None, out date))
            {
                // A parsed date before 1900 is rejected, and the text is left unformatted.
                if (date.Year >= 1900)
                {
                    result = date.ToString("d", outputCultureInfo);
                    return true;
                }
            }

            result = null;
            return false;
        }
    }
}
