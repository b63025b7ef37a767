/*
 * Extension methods that decide whether an amount string could be read either way and that swap
 * between American and European number formats. A string is ambiguous when it has no '.' or ',' at
 * all, or when its only separator is followed by exactly three digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using NumberFormat = IxdeLia.Index.Processor.Index.AmountIndex.NumberFormat;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class AmountUtils
    {
        /// <summary>
        /// Matches an optional non-digit prefix, one to three digits, one '.' or ',' and exactly
        /// three final digits: "1.234" and "$12,345" match, while "1,234.56" and "1234.5" do not.
        /// </summary>
        private static readonly Regex ambiguousRegex = new Regex(@"^[\D]*\d{1,3}[.,]\d{3}$");

        private static readonly Dictionary<NumberFormat, NumberFormat> oppositeFormats =
            new Dictionary<NumberFormat, NumberFormat>
            {
                { NumberFormat.AMERICAN, NumberFormat.EUROPEAN },
                { NumberFormat.EUROPEAN, NumberFormat.AMERICAN },
                { NumberFormat.AMERICAN_UNCOMMON_SEPARATOR, NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR },
                { NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR, NumberFormat.AMERICAN_UNCOMMON_SEPARATOR }
            };

        internal static bool IsAmountAmbiguous(this string value)
        {
            // A value like "1234" gives no separator clue, so it counts as ambiguous.
            if (value.Count(c => c == '.') + value.Count(c => c == ',') == 0) return true;
            if (ambiguousRegex.Match(value).Success) return true;
            return false;
        }

        internal static bool NeedsReparsingAmbiguous(this string value)
        {
            // Unlike IsAmountAmbiguous, a value without any separator returns false here.
            if (ambiguousRegex.Match(value).Success) return true;
            return false;
        }

        internal static bool IsAmericanFormat(this NumberFormat numberFormat)
        {
            return numberFormat == NumberFormat.AMERICAN || numberFormat == NumberFormat.AMERICAN_UNCOMMON_SEPARATOR;
        }

        internal static bool IsEuropeanFormat(this NumberFormat numberFormat)
        {
            return numberFormat == NumberFormat.EUROPEAN ||
                   numberFormat == NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR;
        }

        internal static NumberFormat GetOppositeFormat(this NumberFormat numberFormat)
        {
            if (oppositeFormats.TryGetValue(numberFormat, out NumberFormat value))
            {
                return value;
            }

            // Any format missing from oppositeFormats falls back to EUROPEAN.
            return NumberFormat.EUROPEAN;
        }
    }
}
