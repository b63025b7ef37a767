using System;
using System.Globalization;

namespace QualeZo.Utils
{
    public static class FormatterCore
    {
        /// <summary>
        /// IxdeLia can parse some amounts that the regular invariant culture seems to be fickle about.
        /// Any time we need to find a word parseable as a decimal as opposed to any phrase, we should use this.
        /// </summary>
        public static bool ParseInvariantCurrency(string input, CultureInfo parseCulture, out decimal parsed) 
            => decimal.TryParse(StripCurrencyString(input, parseCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out parsed);

        public static string StripCurrencyString(string input, CultureInfo parseCulture)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            
            // corner case: currency comes as XXXX..XXXX then a seperator then XX
            // These appear on pages as XXXX,XXXX,XX or XXXX.XXXX.XX
            int i = input.Length - 1;
            // Marks the first position after the last separator that is not a digit, so trailing
            // text such as "-" is left out of the digit count.
            int startDecimals = input.Length;
            for (; i >= 0; i--)
            {
                
                if (input[i] == '.' || input[i] == ',')
                {
                    break;
                }
                else if (!char.IsDigit(input[i]))
                {
                    // only record the last position before the weird thing
                    startDecimals = i;
                }
            }

            if (i < 0)
            {
                // we didn't find a seperator
                return input;
            }

            string amount = input;
            amount = amount.Replace(".", string.Empty);
            amount = amount.Replace(",-", string.Empty);
            amount = amount.Replace(",", string.Empty);
            // Exactly three digits follow the last separator, so it could be either a thousands or
            // a decimal separator; the culture decides. For example, "1.234" becomes "1.234" under
            // a culture using "." but "1234" under one using ",".
            if (startDecimals - i == 4)
            {
                // one of these carrots could just be a thousands seperator
                if (parseCulture.NumberFormat.NumberDecimalSeparator == input[i].ToString())
                {
                    // we want the decimal to be at the 4th index back
                    return amount.Insert(amount.Length + 1 + i - input.Length, ".");
                }
                else
                {
                    return amount;
                }
            }
            else
            {
                if (input[i] == '.')
                {
                    // The last separator is ".", so it is taken as the decimal point and every
                    // comma is dropped.
                    return input.Replace(",-", string.Empty).Replace(",", string.Empty);
                }
                else if (input[i] == ',')
                {
                    // The last separator is ",", so it is taken as the decimal point: dots are
                    // dropped and the comma becomes ".".
                    return input.Replace(",-", string.Empty).Replace(".", string.Empty).Replace(",", ".");
                }
                else
                {
                    return amount;
                }
            }
        }

        public static string ConvertFileSizeToHumanReadable(long fileSizeInBytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int unit = 1024;
            int order = 0;
            double size = fileSizeInBytes;

            // Stops at TB, so larger sizes show as a count of TB. For example, 1536 gives "1.5
            // KB".
            while (size >= unit && order < sizes.Length - 1)
            {
                order++;
                size = size / 1024;
            }

            return $"{size:0.##} {sizes[order]}";
        }

        public static bool LooksLikeAmount(string text, CultureInfo parseCulture)
        {
            // remove any spaces for ease of parsing
            return text != null ? ParseInvariantCurrency(text.Replace(" ", ""), parseCulture, out _) : false;
        }
    }
}
