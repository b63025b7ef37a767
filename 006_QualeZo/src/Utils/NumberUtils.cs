/*
 * Numeric helpers for interval overlap along one axis, for deciding whether an OCR'd amount was
 * written with decimals, for digit-only and decimal-place checks, and for pulling the last number
 * out of text. The overlap tests clamp negative overlap to zero and compare it against each span's
 * length. The decimal tests look first at the value and then at the text it was read from, such as
 * a trailing ".00".
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.Utils
{
    public static class NumberUtils
    {
        /// <summary>
        /// Upper bound checked before the value is cast to long in TextIsDecimal.
        /// </summary>
        static readonly decimal MAX_LONG_VALUE_AS_DEC = Convert.ToDecimal(long.MaxValue);

        /// <summary>
        /// The same test for a float start (RectangleF edges), called as an extension.
        /// </summary>
        public static bool CoordsOverlap(this float aStart, double aEnd, double bStart, double bEnd, double overlapFraction = 0.001)
            => CoordsOverlap((double)aStart, aEnd, bStart, bEnd, overlapFraction);

        public static bool CoordsOverlap(this double aStart, double aEnd,
            double bStart, double bEnd, double overlapFraction = 0.001)
        {
            // Example: [0,10] and [9,20] overlap by 1, and 1/10 = 0.1 exceeds 0.001, so they count
            // as overlapping. For a zero-length span the overlap is 0, the ratio is 0/0 = NaN and
            // compares false, so only the other span's ratio decides.
            var overlap = Math.Max(0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));

            return overlap / (aEnd - aStart) > overlapFraction ||
                overlap / (bEnd - bStart) > overlapFraction;
        }

        /// <summary>
        /// Calculates overlap between two coordinates if one of them is
        /// longer or equals than the other one. This can be used i.e. with searches
        /// of PDF annotation intersections.
        /// </summary>
        public static bool CoordsOverlapWithMaximum(double aStart, double aEnd,
            double bStart, double bEnd)
        {
            // The check only counts when b is at least as long as a, within a 0.001 tolerance;
            // otherwise it returns false at once.
            if (Math.Abs(bEnd - bStart) + 0.001 < Math.Abs(aEnd - aStart))
                return false;

            var overlap = Math.Max(0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));

            return overlap / (aEnd - aStart) > 0.001 ||
                overlap / (bEnd - bStart) > 0.001;
        }

        public static bool IndexedLocationIsDecimal(decimal value,
            IndexedLocation indexedLocation)
        {
            // Any fractional part decides at once. Whole values need the source text to show
            // decimals.
            if (value - Math.Floor(value) > 0.0M)
                return true;

            return TextIsDecimal(value, indexedLocation.Text);
        }

        public static bool TextIsDecimal(decimal value, string text)
        {
            try
            {
                if (value > MAX_LONG_VALUE_AS_DEC)
                    return false;

                // Casting a decimal below long.MinValue throws. As with a null text, the catch
                // turns that into false.
                var startNumber = ((long)Math.Floor(value)).ToString();

                if (text.Length > startNumber.Length)
                {
                    // Example: value 1500 with text "1500,00" is 7 characters against 4 digits and
                    // ends in ",00", so it counts as a decimal.
                    if (text.EndsWith(".00") || text.EndsWith(",00"))
                        return true;
                }
            }
            catch
            {
                // Ignore conversion errors
            }

            return false;
        }

        public static bool HasDecimals(decimal amount)
        {
            return amount % 1 != 0;
        }

        public static bool IsMoreThanElevenDigitNumber(object value)
        {
            var stringValue = value as string;

            if (stringValue == null)
                return false;

            // Only strings count, and they need 12 or more characters, all ASCII digits.
            if (stringValue.Length > 11 && IsDigitsOnly(stringValue))
                return true;

            return false;
        }

        public static bool IsDigitsOnly(string str)
        {
            // An empty string has no offending character, so it yields true.
            foreach (var c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        public static int GetSignificantDecimalPlaces(this decimal number)
        {
            // Whole numbers return early; otherwise TrimEnd would strip integer zeros, as in
            // "100", and no '.' would be found.
            if (number % 1 == 0)
            {
                return 0;
            }
            // Decimal keeps its scale in ToString, so 1.2500 prints "1.2500" and trims to "1.25",
            // giving 2.
            var stringNumber = number
                .ToString(CultureInfo.InvariantCulture)
                .TrimEnd('0');
            var significantDecimalPlaces = stringNumber.Length -
                                           stringNumber.IndexOf('.') - 1;
            return significantDecimalPlaces;
        }

        public static bool NumbersMatchInDifferentThousandsScale(decimal amount,
            decimal amountToScale, decimal scale)
        {
            var significantPlaces = GetSignificantDecimalPlaces(amount);
            // Example: amount 1.5, amountToScale 1500, scale 0.001 gives 1.500 rounded to 1 place,
            // which is 1.5, so the numbers match.
            return amount == Math.Round(amountToScale * scale,
                       significantPlaces);
        }

        public static int ExtractNumericPart(this string text)
        {
            // RightToLeft finds the last run of digits, e.g. "page12of34" yields 34.
            var regExValue = Regex.Match(text, @"\d+", RegexOptions.RightToLeft).Value;
            
            // Gives -1 when the text has no digits or the digits overflow int, e.g. "99999999999".
            if (string.IsNullOrEmpty(regExValue)
                || !int.TryParse(regExValue.ToString(), out var value))
            {
                return -1;
            }

            return value;
        }
    }
}
