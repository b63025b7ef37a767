/*
 * Normalizes a text cell for output. A date is reformatted first. Otherwise one leading currency
 * symbol is set aside, the rest is reduced to an invariant decimal string and parsed, and the
 * number is written in the write culture. The parse culture only settles a final separator
 * followed by exactly three digits.
 */
using System.Globalization;
using System.Linq;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class Formatter
    {
        /// <summary>
        /// Settable, so callers can change which leading characters TryProcessText treats as a
        /// currency prefix.
        /// </summary>
        internal static char[] CurrencySymbols { get; set; } =
        {
            '$', '¢', '£', '¤', '¥', '֏', '؋', '߾', '߿', '৲', '৳', '৻', '૱', '௹', '฿', '៛', '₠', '₡', '₢', '₣', '₤', '₥', '₦', '₧', '₨', '₩', '₪',
            '₫', '€', '₭', '₮', '₯', '₰', '₱', '₲', '₳', '₴', '₵', '₶', '₷', '₸', '₹', '₺', '₻', '₼', '₽', '₾', '₿', '꠸', '﷼', '﹩', '＄', '￠', '￡',
            '￥', '￦'
        };

        internal static bool TryParseInvariantCurrency(string input, CultureInfo parseCulture, out decimal parsed)
        {
            // StripCurrencyString emits '.' as its decimal point, hence the invariant culture.
            return decimal.TryParse(StripCurrencyString(input, parseCulture), NumberStyles.Any,
                CultureInfo.InvariantCulture, out parsed);
        }

        internal static string StripCurrencyString(string input, CultureInfo parseCulture)
        {
            if (string.IsNullOrEmpty(input))
                return "";
            // strip all but the final separator and the digits following
            int i = input.Length - 1;
            int j = input.Length;
            // The backward scan leaves i on the last separator, or at -1 if there is none. It
            // leaves j on the leftmost non-digit after that separator, or at the length. So j - i
            // - 1 counts the digits directly after the separator.
            for (; i >= 0; i--)
            {
                if (input[i] == '.' || input[i] == ',')
                    break;
                if (!char.IsDigit(input[i]))
                    j = i;
            }

            if (i < 0)
                return input;
            // "1,234.56" becomes "1234.56" through the American branch. "1.234,-" becomes "1234"
            // through the European branch, which drops ",-", removes '.' and turns ',' into '.'.
            string stripped = input;
            // remove dots (thousand separators)
            stripped = stripped.Replace(".", string.Empty);
            // remove euro ",-" at the end of regular numbers
            stripped = stripped.Replace(",-", string.Empty);
            // remove commas (thousand separators)
            stripped = stripped.Replace(",", string.Empty);
            // use knowledge about the local decimal separator to resolve ambiguous values with three digits after
            // the final separator e.g. 1.234 might be a decimal value - OR - 1.234 is 1234 euros
            if (j - i == 4)
            {
                // For "1.234", i is 1 and j is 5. If the parse culture's decimal separator is '.',
                // the dot is reinserted at 4 + 1 + 1 - 5 = 1, giving "1.234"; otherwise the result
                // is 1234.
                if (parseCulture.NumberFormat.NumberDecimalSeparator ==
                    input[i].ToString(CultureInfo.InvariantCulture))
                    return stripped.Insert(stripped.Length + 1 + i - input.Length, ".");
                return stripped;
            }

            // american number format
            if (input[i] == '.') return input.Replace(",-", string.Empty).Replace(",", string.Empty);
            // european number format
            if (input[i] == ',') return input.Replace(",-", string.Empty).Replace(".", string.Empty).Replace(",", ".");
            return stripped;
        }

        internal static bool LooksLikeAmount(string text, CultureInfo parseCulture)
        {
            if (text == null)
                return false;
            // Spaces are removed first, so "1 234,50" still parses as 1234.50.
            return TryParseInvariantCurrency(text.Replace(" ", ""), parseCulture, out _);
        }

        internal static bool TryProcessText(string text, out string result, CultureInfo parseCulture,
            CultureInfo writeCulture)
        {
            try
            {
                CultureInfo outputCultureInfo = writeCulture;

                // first we must process a date, because that can be interpreted as a number
                if (DateTimeFormatter.TryProcessText(text, out string date, parseCulture, writeCulture))
                {
                    result = date;
                    return true;
                }

                string currencyprefix = "";
                string processedText = text.Replace(" ", "");
                if (processedText.Length >= 2 && CurrencySymbols.Contains(processedText[0]))
                {
                    currencyprefix = processedText[0].ToString();
                    processedText = processedText.Substring(1);
                }

                if (TryParseInvariantCurrency(processedText, parseCulture, out decimal amount))
                {
                    // Format "G" writes no group separators. "€1.234,56", read with a
                    // comma-decimal parse culture and written with a dot-decimal culture, becomes
                    // "€1234.56".
                    result = currencyprefix + amount.ToString("G", outputCultureInfo);
                    return true;
                }

                // Text that is neither a date nor an amount passes through unchanged and still
                // counts as success. False is returned only when an exception is caught.
                result = text;
                return true;
            }
            catch
            {
                result = text;
                return false;
            }
        }
    }
}
