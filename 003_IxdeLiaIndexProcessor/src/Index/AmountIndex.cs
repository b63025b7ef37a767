/*
 * Finds numeric amounts in a sentence, decides for each whether it is written European style
 * (parsed with nl-NL) or American style (parsed with the invariant culture), and records each
 * value with its location. IndexSentence first parses the sentence with spaces removed as whole
 * amounts. It then parses each space-separated word as a partial amount, skipping values the first
 * pass produced. TryParseString does the per-match work: NumberFormatFromString picks a format,
 * odd separators and currency symbols are normalized, an alternative reading is kept when the text
 * needs reparsing, and CreateTypedIndexedLocation wraps the context's location to match. Results
 * go into Index, NoPartialsIndex, the context's IndexedAmounts and, for text outside the main
 * rotation, the collection's NotInMainOrientation list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Index
{
    public class AmountIndex : BaseIndex
    {
        public enum NumberFormat
        {
            EUROPEAN,
            AMERICAN,
            EUROPEAN_UNCOMMON_SEPARATOR,
            AMERICAN_UNCOMMON_SEPARATOR
        }

        /// <summary>
        /// Characters accepted as digit-group marks besides '.' and ','. The regex allows them
        /// between digits, and TryParseString rewrites them to the chosen culture's group separator
        /// before parsing.
        /// </summary>
        private static readonly char[] UncommonEuropeanSeparators = new[] {'"', '\'', '`', '_', '’', '‘'};

        /// <summary>
        /// Matches an optional leading dash, an optional currency symbol, then digits where each
        /// digit may be followed by one separator, ending on a digit, plus an optional trailing
        /// dash. Group 1 holds only the digit part, but callers use the whole match. Separators
        /// can't be doubled or trail, so "1,,2" yields two matches, "1" and "2".
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"[" + string.Join("", StringUtils.AllDashes) + @"]?\p{Sc}?((?:[0-9][.," + string.Join("", UncommonEuropeanSeparators) + @"]?)*[0-9])[" + string.Join("", StringUtils.AllDashes) + @"]?");

        /// <summary>
        /// Holds every indexed amount keyed by value, partial word matches included; bracketed
        /// amounts are stored under their negated value.
        /// </summary>
        public Dictionary<decimal, List<IndexedLocation>> Index { get; private set; }

        /// <summary>
        /// Like Index but without entries from the per-word partial pass, except bracketed amounts,
        /// which go into both.
        /// </summary>
        public Dictionary<decimal, List<IndexedLocation>> NoPartialsIndex { get; private set; }

        /// <summary>
        /// Gives the parsing culture for each format: nl-NL reads '.' as the group separator and
        /// ',' as the decimal separator, the invariant culture the reverse. The uncommon variants
        /// reuse these because their odd separators are rewritten to the culture's group separator
        /// first.
        /// </summary>
        public static Dictionary<NumberFormat, CultureInfo> NumberFormatToCultureInfo { get; } =
            new Dictionary<NumberFormat, CultureInfo>
            {
                {NumberFormat.EUROPEAN, new CultureInfo("nl-NL")},
                {NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR, new CultureInfo("nl-NL")},
                {NumberFormat.AMERICAN_UNCOMMON_SEPARATOR, CultureInfo.InvariantCulture},
                {NumberFormat.AMERICAN, CultureInfo.InvariantCulture}
            };

        internal AmountIndex(IndexCollection indexCollection) : base("amount", indexCollection)
        {
            Index = new Dictionary<decimal, List<IndexedLocation>>();
            NoPartialsIndex = new Dictionary<decimal, List<IndexedLocation>>();
            NeedsDigits = 1;
            MinLength = 1;
        }

        /// <summary>
        /// Scans the amount from its last character to its first, tracking the rightmost separator
        /// and the characters around it. "1,234.56" hits '.' then ',' and stops as inconsistent,
        /// giving AMERICAN; "1.234,56" gives EUROPEAN; "1.234.567" has a consistent second '.',
        /// giving EUROPEAN; "12.5" has one character right of the '.', so the single-separator rule
        /// returns AMERICAN.
        /// </summary>
        public static NumberFormat NumberFormatFromString(string number)
        {
            var usedSeparator = ' ';
            var hasConsistentSeparator = true;
            var usedSecondSeparator = false;
            var usesUncommonEuropeanSeparator = false;
            // Counts every character to the right of the rightmost separator, a trailing dash
            // included, because the scan reaches them before any separator.
            var charCountBeforeSeparator = 0;
            // Reset at every separator; with a single separator it ends as the number of digits
            // left of it, e.g. 1 for "1.234".
            var charCountFromSeparator = 0;
            var isNegative = false;
            // Set at each separator and cleared by any later non-zero character, so it ends true
            // only when everything left of the last separator processed is '0', e.g. "0.500".
            var amountEndsWithZeroDecimals = false;

            for (var i = number.Length - 1; i >= 0; --i)
            {
                var c = number[i];
                // Only a dash in the last position marks a trailing minus; it adds one to
                // charCountBeforeSeparator, which the single-separator rule allows for.
                if (i == number.Length - 1 && c == '-') isNegative = true;
                if (c == '.' || c == ',' || UncommonEuropeanSeparators.Contains(c))
                {
                    charCountFromSeparator = 0;
                    amountEndsWithZeroDecimals = true;
                    if (UncommonEuropeanSeparators.Contains(c)) usesUncommonEuropeanSeparator = true;
                    if (usedSeparator == ' ')
                    {
                        usedSeparator = c;
                        continue;
                    }

                    usedSecondSeparator = true;
                    // A repeat of the same separator keeps scanning; a different one ends the scan
                    // with the separators marked inconsistent.
                    if (usedSeparator == c) continue;
                    hasConsistentSeparator = false;
                    break;
                }

                if (c != '0') amountEndsWithZeroDecimals = false;
                if (usedSeparator == ' ') charCountBeforeSeparator++;
                else if (char.IsDigit(c)) charCountFromSeparator++;
            }

            // With an odd separator present, the rightmost separator decides: '.' makes it a
            // decimal mark with American grouping, anything else gives European grouping, e.g.
            // "1'234,56" or "1'234".
            if (usesUncommonEuropeanSeparator)
                return usedSeparator == '.' ? NumberFormat.AMERICAN_UNCOMMON_SEPARATOR : NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR;

            // Single-separator rule: the separator is read as a decimal mark unless exactly three
            // characters follow it (four with a trailing minus), at most three digits precede it,
            // and the part before it isn't all zeros. "0.500" returns AMERICAN (0.5) through the
            // zero test, and "12,50" returns EUROPEAN.
            if (!usedSecondSeparator) // if no two separators are used, we have to use some trickery to know the correct format
                if (
                    charCountBeforeSeparator != (isNegative ? 4 : 3) || charCountFromSeparator > 3 || // sometimes one digit can be parsed as thousand separator, e.g. 1 234 as 1.234 was wrongly recognized, therefore more than 3 digits are required. This problem does not exist in the reversed case, because decimals can also be single digits which makes the implementation easier 
                    amountEndsWithZeroDecimals) // for amounts that shouldn't have a decimal separator, e.g. na.200 || .000 etc.
                    return usedSeparator == '.' ? NumberFormat.AMERICAN : NumberFormat.EUROPEAN;

            if (usedSeparator == '.' && hasConsistentSeparator) return NumberFormat.EUROPEAN; // an unclear number like 1.234 will be identified as an European typed number
            if (usedSeparator == '.' || (usedSeparator == ',' && hasConsistentSeparator)) return NumberFormat.AMERICAN; // an unclear number like 1,234 will be identified as an American typed number
            // Reached by a mixed pair whose rightmost separator is ',' ("1.234,56") and by
            // three-digit numbers with no separator, which nl-NL parses unchanged.
            return NumberFormat.EUROPEAN; // default when nothing can be derived
        }

        /// <summary>
        /// Runs two passes whose offsets both count characters of the sentence with spaces removed.
        /// Each pass swallows its own exceptions, so a throw in the first leaves withoutSpaces null
        /// and nothing is skipped in the second.
        /// </summary>
        internal override void IndexSentence(ref string joinedWithSpace, ref string joinedWithoutSpace, BaseIndexContext context)
        {
            List<decimal> withoutSpaces = null;

            // numbers without spaces are required because due to user formatting they can be tokenized by azure in different ways
            // we will handle the indexing of all combinations of characters that should not be handle as an amount because of the spaces
            /* e.g.
             * param: "amount 1,000,035.54 euros"
             * pass 1. "amount 1,000,035.54 euros" index: [1000035.54], ignore: [] 
             * pass 2. "1,000,035.54" index: [1000035] ignore: [1000035.54]
             * pass 3. "000,035.54" index: [35.54] ignore: [1000035, 1000035.54]
            */
            try
            {
                context.SetIndexType(IndexType.Decimal);
                withoutSpaces = TryParseString(joinedWithoutSpace, context, false);
            }
            catch { }

            try
            {
                var words = joinedWithSpace.Split(' ');
                var skipChars = 0;
                if (words.Length > 1)
                {
                    foreach (var word in words)
                    {
                        TryParseString(word, context, true, withoutSpaces, skipChars);
                        // Spaces aren't counted, so each word's offset uses the same space-free
                        // coordinates as the first pass; empty entries from doubled spaces add
                        // nothing.
                        skipChars += word.Length;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The pattern is unanchored and needs only one digit, so any input containing a digit
        /// returns true, e.g. "abc 7".
        /// </summary>
        public bool IsNumber(string input)
        {
            return NumberRegex.IsMatch(input.Trim());
        }

        // returns the values that were indexed
        private List<decimal> TryParseString(string input, BaseIndexContext context, bool isPartial, List<decimal> ignoreValues = null, int skipChars = 0)
        {
            // Indexes every amount matched in input and returns the parsed values that weren't
            // skipped, unnegated even for bracketed ones. Offsets given to the context are match
            // positions plus skipChars. isPartial marks values and keeps them out of
            // NoPartialsIndex, and ignoreValues filters both the main and the alternative reading.
            MatchCollection matches = NumberRegex.Matches(input);
            var valuesThatWereParsedWithBreakingSpaces = new List<decimal>();

            foreach (Match match in matches)
            {
                var startIdx = match.Index;
                // The whole match, dashes and currency symbol included, is classified, so
                // NumberFormatFromString can see a trailing minus.
                var extractedAmount = StringUtils.SimplifyDashes(match.Captures[0].ToString());
                var numberFormat = NumberFormatFromString(extractedAmount);
                // Odd separators become the chosen culture's group separator: '.' for the European
                // variant, ',' for the American one, e.g. "1'234,56" becomes "1.234,56" and parses
                // as 1234.56.
                if (numberFormat == NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR ||
                    numberFormat == NumberFormat.AMERICAN_UNCOMMON_SEPARATOR)
                    extractedAmount = Regex.Replace(extractedAmount, $"[{string.Join("", UncommonEuropeanSeparators)}]+", numberFormat == NumberFormat.EUROPEAN_UNCOMMON_SEPARATOR ? "." : ",");

                // NumberStyles.Any only accepts the parsing culture's own symbol, '€' for nl-NL or
                // '¤' for the invariant culture, so the matched symbol is swapped first.
                extractedAmount = ReplaceCurrencySymbolByNumberFormatCurrencySymbol(extractedAmount, numberFormat);

                AmountValue otherFormatValue = null;
                var isAmbiguous = extractedAmount.IsAmountAmbiguous();
                IndexedLocation indexedLocation;
                if (extractedAmount.NeedsReparsingAmbiguous())
                {
                    // i.e. "5.000" got parsed to an uncommon amount, but should be reparsed under another format as well
                    var otherFormat = numberFormat.GetOppositeFormat();
                    // The same text is parsed under the opposite format's culture; it becomes the
                    // alternative reading only if parsing succeeds and the value isn't in
                    // ignoreValues.
                    if (decimal.TryParse(extractedAmount, NumberStyles.Any,
                        NumberFormatToCultureInfo[otherFormat], out var otherFormatDecimal))
                    {

                        if (ignoreValues == null || !ignoreValues.Contains(otherFormatDecimal)) // ignore parsing as american format if the value is already in the index
                        {
                            otherFormatValue = new AmountValue { Decimal = otherFormatDecimal, Format = otherFormat };
                        }
                    }
                }
                // Text that fails to parse under the chosen culture produces no index entry.
                if (decimal.TryParse(extractedAmount, NumberStyles.Any, NumberFormatToCultureInfo[numberFormat], out var parsedDecimal))
                {
                    if (ignoreValues == null || !ignoreValues.Contains(parsedDecimal)) // ignore parsing as american format if the value is already in the index
                    {
                        // Recorded before the bracket check, so the caller's ignore list holds the
                        // positive value even when the index stores its negation.
                        valuesThatWereParsedWithBreakingSpaces.Add(parsedDecimal);
                        var initialAmountValue = new AmountValue { Format = numberFormat, Decimal = parsedDecimal };
                        // For accounting-style negatives, a '(' right before the match and ')'
                        // right after widen the range: "(1,234.56)" has the match at 1 and ')' at
                        // 9, giving start 0 and length 10.
                        if (startIdx - 1 >= 0 && input[startIdx - 1] == '(' && startIdx + extractedAmount.Length < input.Length && input[startIdx + extractedAmount.Length] == ')')
                        {
                            context.SetStringRange(startIdx - 1 + skipChars, length: extractedAmount.Length + 2);
                            indexedLocation = CreateTypedIndexedLocation(context, initialAmountValue, otherFormatValue, isAmbiguous);
                            context.IndexedAmounts.UpsertElement(parsedDecimal, indexedLocation);
                            if (!context.TextIsInMainRotation)
                            {
                                IndexCollection.NotInMainOrientation.Add(indexedLocation);
                            }

                            // Set after the location is created, so the location's text is the
                            // bracketed number formatted with WriteCulture rather than the OCR
                            // text.
                            indexedLocation.Text = "(" + parsedDecimal.ToString(context.WriteCulture) + ")";
                            initialAmountValue.TextValue = indexedLocation.Text;
                            initialAmountValue.HasBrackets = true;
                            // Both readings are negated and flagged as bracketed. The index keys
                            // below use -parsedDecimal, while context.IndexedAmounts above keeps
                            // the positive key.
                            initialAmountValue.Decimal = -parsedDecimal;
                            if (otherFormatValue != null)
                            {
                                otherFormatValue.TextValue = "(" + otherFormatValue.Decimal.ToString(context.WriteCulture) + ")";
                                otherFormatValue.Decimal = -otherFormatValue.Decimal;
                                otherFormatValue.HasBrackets = true;
                            }

                            // Must follow CreateTypedIndexedLocation, which always writes Decimal.
                            // A '%' anywhere in input, not only next to the match, marks the
                            // location as a percentage.
                            if (input.Contains('%'))
                            {
                                indexedLocation.IndexType = IndexType.Percentage;
                            }

                            // Bracketed amounts go into NoPartialsIndex even from the per-word
                            // pass, because isPartial isn't checked on this branch.
                            Index.UpsertElement(-parsedDecimal, indexedLocation);
                            NoPartialsIndex.UpsertElement(-parsedDecimal, indexedLocation);
                        }
                        else
                        {
                            context.SetStringRange(startIdx + skipChars, length: extractedAmount.Length);
                            indexedLocation = CreateTypedIndexedLocation(context, initialAmountValue, otherFormatValue, isAmbiguous);
                            context.IndexedAmounts.UpsertElement(parsedDecimal, indexedLocation);
                            if (!context.TextIsInMainRotation)
                            {
                                IndexCollection.NotInMainOrientation.Add(indexedLocation);
                            }
                            if (input.Contains('%'))
                            {
                                indexedLocation.IndexType = IndexType.Percentage;
                            }

                            indexedLocation.Text = parsedDecimal.ToString(context.WriteCulture);
                            initialAmountValue.TextValue = indexedLocation.Text;
                            initialAmountValue.IsPartial = isPartial;
                            if (otherFormatValue != null)
                            {
                                otherFormatValue.TextValue = otherFormatValue.Decimal.ToString(context.WriteCulture);
                                otherFormatValue.IsPartial = isPartial;
                            }
                            Index.UpsertElement(parsedDecimal, indexedLocation);
                            if (!isPartial)
                            {
                                NoPartialsIndex.UpsertElement(parsedDecimal, indexedLocation);
                            }
                        }
                    }
                }
            }

            return valuesThatWereParsedWithBreakingSpaces;
        }

        /// <summary>
        /// Wraps the context's new location according to how the amount was read. With an
        /// alternative reading, the initial reading is passed first if its format passes
        /// IsAmericanFormat, otherwise the alternative is. Without one, an ambiguous amount gets
        /// the generic wrapper, else the format picks the American or European wrapper. A format
        /// passing neither check leaves the location unwrapped.
        /// </summary>
        private IndexedLocation CreateTypedIndexedLocation(BaseIndexContext context, AmountValue initialAmountValue,
            AmountValue otherFormatValue, bool isAmbiguous)
        {
            var indexedLocation = context.CreateIndexedLocation();
            if (otherFormatValue != null)
            {
                indexedLocation = initialAmountValue.Format.IsAmericanFormat()
                    ? new IndexedAmbiguousAmountLocation(indexedLocation, initialAmountValue, otherFormatValue)
                    : new IndexedAmbiguousAmountLocation(indexedLocation, otherFormatValue, initialAmountValue);
            }
            else if (isAmbiguous)
            {
                indexedLocation = new IndexedAmountLocation(indexedLocation);
            }
            else if (initialAmountValue.Format.IsAmericanFormat())
            {
                indexedLocation = new IndexedAmericanAmountLocation(indexedLocation);
            }
            else if (initialAmountValue.Format.IsEuropeanFormat())
            {
                indexedLocation = new IndexedEuropeanAmountLocation(indexedLocation);
            }

            // Overrides the context's type for every wrapper; callers set Percentage afterwards
            // when needed.
            indexedLocation.IndexType = IndexType.Decimal;

            return indexedLocation;
        }

        /// <summary>
        /// The lookbehind limits replacement to a symbol at the very start or right after a leading
        /// '-', e.g. "-$12" becomes "-¤12" for AMERICAN.
        /// </summary>
        private string ReplaceCurrencySymbolByNumberFormatCurrencySymbol(string amountString, NumberFormat numberFormat)
        {
            var newCurrencySymbol = NumberFormatToCultureInfo[numberFormat].NumberFormat.CurrencySymbol;

            const string regexPattern = @"(?<=^-?)\p{Sc}";
            return Regex.Replace(amountString, regexPattern, newCurrencySymbol);
        }

        /// <summary>
        /// True only when both dictionaries are empty. Every NoPartialsIndex entry is also upserted
        /// into Index, so Index alone decides in practice.
        /// </summary>
        public override bool IsEmpty()
        {
            return Index.Keys.Count == 0 && NoPartialsIndex.Keys.Count == 0;
        }
    }
}
