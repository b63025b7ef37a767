/*
 * Finds dates in sentence text and indexes each one, keyed by DateTime, by the location of its
 * characters on the page. IndexSentence tries numeric patterns first and written-month patterns
 * after them, and it stops at the first pattern that yields a parsed date. ExecuteRegex and
 * ExecuteMonthRegex turn each match into a character range on the context. The parse helpers then
 * insert the result into both the context's IndexedDates and this index. Parsed dates outside a
 * fixed year window are dropped, and static helpers expose written-month parsing and that window
 * to other code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
namespace IxdeLia.Index.Processor.Index
{
    public class DateIndex : BaseIndex
    {
        //dd-mm-yyyy, dd/mm/yyyy, dd xxxx-xxx yyyy, etc.
        public static Regex YearLastRegex { get; } = new Regex(@"(?:^|[^0-9])([0-3]?[0-9]{1}([\W]{1,2})[0-3]?[0-9]{1}\2(?:19|20|21)?[0-9]{2})");
        //xxxx-xx-xx
        public static Regex YearFirstRegex { get; } = new Regex(@"(?:^|[^0-9])((?:19|20|21)[0-9]{2}([\W]{1,2})[0-3]?[0-9]{1}\2[0-3]?[0-9]{1})");
        //yyyy年xx月xx日
        public static Regex AsianRegex { get; } = new Regex(@"(?:^|[^0-9]{1,2})((?:19|20|21){0,1}[0-9]{2}[年,년, ]{1,2}[0-1]?[0-9]{1}[月,월, ]{1,2}[0-3]?[0-9]{1})[日,일, ]{1,2}");
        //20150314
        public static Regex EightNumberRegex { get; } = new Regex(@"(?:^|[^0-9])((?:19|20|21)[0-9]{2}[0-1]{1}[0-9]{1}[0-3]{1}[0-9]{1})");

        // 11 september 2007, 11september 2007
        private static WrittenMonthRegex WMYearLastRegex = new WrittenMonthRegex(new Regex(@"(?:^|[^0-9])(([0-3]?[0-9]{1})([\W]{1,2})([\p{L}]+)[\W]{1,2}((?:19|20|21)?[0-9]{2}))"), 2, 4, 5);
        // 2007 september 11
        private static WrittenMonthRegex WMYearFirstRegex = new WrittenMonthRegex(new Regex(@"(?:^|[^0-9])(((?:19|20|21)[0-9]{2})([\W]{1,2})([\p{L}]+)\3([0-3]?[0-9]{1}?))"), 5, 4, 2);
        // September 11/12 2007
        private static WrittenMonthRegex WMMonthFirstRegex = new WrittenMonthRegex(new Regex(@"(?:^|[^0-9])(([\p{L}]+)[,\.]?([\W]{1,2})([0-3]?[0-9]{1}?)[,\.]?\3((?:19|20|21)?[0-9]{2}))"), 4, 2, 5);
        /// <summary>
        /// Used for European (day first), written-month and eight-digit parses.
        /// </summary>
        private static CultureInfo DutchCulture = new CultureInfo("nl-NL");
        private const int MIN_YEAR = 1930;
        private const int MAX_YEAR_OFFSET = 50;
        private const int MINIMUM_MAX_YEAR_BOUND = 2100;
        /// <summary>
        /// Each date key maps to the list of locations where that date was found.
        /// </summary>
        public Dictionary<DateTime, List<IndexedLocation>> Index { get; private set; }

        internal DateIndex(IndexCollection indexCollection) : base("date", indexCollection)
        {
            Index = new Dictionary<DateTime, List<IndexedLocation>>();
            NeedsDigits = 3;
            MinLength = 5;
        }

        public void FixDateIndexAfterCacheRetrieval()
        {
            //Dates read back from the cache may carry a time component.
            //Round each of them to the nearest day and merge their locations under that key.

            foreach (DateTime key in Index.Keys.ToList())
            {
                // A key whose hour is 0 stays where it is. Hours 1 to 11 round down to the same
                // day and 12 or later round up, so 14:00 on the 3rd becomes the 4th. Minutes are
                // not considered.
                var indexedDateTime = key.Date;
                if (key.Hour >= 12)
                {
                    indexedDateTime = indexedDateTime.AddDays(1);
                }
                else if (key.Hour == 0)
                    continue;

                // The keys were copied to a list before the loop, so removing and adding keys here
                // is allowed. The locations are taken out first and then merged into the rounded
                // key, which may already exist.
                var list = Index[key];
                Index.Remove(key);
                Index.UpsertElements(indexedDateTime, list);
            }
        }

        internal override void IndexSentence(ref string joinedWithSpace, ref string joinedWithoutSpace, BaseIndexContext context)
        {
            context.SetIndexType(IndexType.Date);
            // Each numeric check ends the sentence on success, so later patterns never see a
            // sentence where an earlier one parsed a date. Year-last and year-first run on the
            // spaced text, while the Asian and eight-digit forms run on the text without spaces.
            if (ExecuteRegex(YearLastRegex, ref joinedWithSpace, context))
                return;
            if (ExecuteRegex(YearFirstRegex, ref joinedWithSpace, context))
                return;
            if (ExecuteRegex(AsianRegex, ref joinedWithoutSpace, context))
                return;
            if (ExecuteRegex(EightNumberRegex, ref joinedWithoutSpace, context))
                return;

            // Written months are tried only after every numeric form has failed.
            if (ExecuteMonthRegex(WMYearLastRegex, ref joinedWithSpace, context))
                return;
            if (ExecuteMonthRegex(WMYearFirstRegex, ref joinedWithSpace, context))
                return;
            if (ExecuteMonthRegex(WMMonthFirstRegex, ref joinedWithSpace, context))
                return;
        }

        /// <summary>
        /// Returns true if any match in input parsed into an indexed date. For each match it sets
        /// the range start, then HandleRegexMatch sets the length and parses.
        /// </summary>
        bool ExecuteRegex(Regex regex, ref string input, BaseIndexContext context)
        {
            var matchCollection = regex.Matches(input);

            // Every pattern except YearFirstRegex may fall back to an American reading in
            // HandleRegexMatch.
            var tryUS = regex != YearFirstRegex;
            var asian = regex == AsianRegex;
            var eightNumberStyle = regex == EightNumberRegex;
            var foundDates = false;

            // The match runs on FormKC-normalized text, so full-width digits and markers match,
            // and the offset below is mapped back onto the unnormalized input, which can differ in
            // length.
            if (asian)
            {
                //For these tests we do want to normalize.
                matchCollection = regex.Matches(input.Normalize(NormalizationForm.FormKC));
            }

            foreach (Match match in matchCollection)
            {
                // Group 1 leaves out the non-digit character that the leading alternative may
                // consume.
                var matchIndex = match.Groups[1].Captures[0].Index;
                if (asian)
                    matchIndex = ToOriginalIndex(input, matchIndex);
                // The start is the count of non-space characters before the date, so offsets in
                // the spaced text line up with positions counted without spaces. For the
                // space-free inputs this equals the index itself.
                context.SetStringRange(input.Substring(0, matchIndex).Count(c => c != ' '), -1);
                foundDates |= HandleRegexMatch(match, context, tryUS, asian, eightNumberStyle);
            }

            return foundDates;
        }

        /// <summary>
        /// Maps an offset in the FormKC-normalized string back to the original. It grows the
        /// original prefix until its normalized form reaches that length and returns the first such
        /// position, or the full length if none does. Positions that would split a surrogate pair
        /// are skipped. When normalization changes no lengths, the result equals normalizedIndex.
        /// Each step re-normalizes a prefix, so the cost grows with the square of the length.
        /// </summary>
        private static int ToOriginalIndex(string original, int normalizedIndex)
        {
            for (var i = 0; i < original.Length; i++)
            {
                if (char.IsLowSurrogate(original[i]))
                    continue;
                if (original.Substring(0, i).Normalize(NormalizationForm.FormKC).Length >= normalizedIndex)
                    return i;
            }
            return original.Length;
        }

        bool ExecuteMonthRegex(WrittenMonthRegex wmRegex, ref string input, BaseIndexContext context)
        {
            var matches = wmRegex.Regex.Matches(input);
            var foundDates = false;
            foreach (Match match in matches)
            {
                // The start comes from group 1, and the length below is the non-space count of the
                // whole match text.
                var start = input.Substring(0, match.Groups[1].Captures[0].Index).Count(c => c != ' ');
                var unprocessedDate = match.Captures[0].ToString();
                // Returns null when the word is not a known month, so text like "11 apples 2007"
                // is skipped without setting a range.
                string convertedDate = ConvertWrittenMonthMatchToString(match, wmRegex.DayPos, wmRegex.MonthPos, wmRegex.YearPos, context.UserCulture);
                if (convertedDate != null)
                {
                    context.SetStringRange(start, unprocessedDate.Count(c => c != ' '));
                    // The converted "day-month-year" string is parsed with the Dutch culture and
                    // tagged as a written-month date.
                    foundDates |= TryParseInsertDate(convertedDate, context, out _, DateType.WrittenMonth);
                }
            }
            return foundDates;
        }

        /// <summary>
        /// Parses input as one written-month date, trying the three patterns in order and returning
        /// true for the first result that parses within bounds. Unless acceptPartials is true, a
        /// match must have no non-space characters before it and must span the whole input.
        /// </summary>
        public static bool TryParseWrittenMonthString(string input, out DateTime outputDate, CultureInfo userCulture, bool acceptPartials = false)
        {
            outputDate = default;
            var matchExpressions = new List<WrittenMonthRegex>()
            {
                WMYearLastRegex,
                WMYearFirstRegex,
                WMMonthFirstRegex
            };
            foreach (var wmRegex in matchExpressions)
            {
                var matches = wmRegex.Regex.Matches(input);
                foreach (Match match in matches)
                {
                    var start = input.Substring(0, match.Index).Count(c => c != ' ');
                    if (!acceptPartials && start > 0)
                        continue;
                    if (!acceptPartials && match.Length != input.Length)
                        continue;
                    string convertedDate = ConvertWrittenMonthMatchToString(match, wmRegex.DayPos, wmRegex.MonthPos, wmRegex.YearPos, userCulture);
                    if (convertedDate != null)
                    {
                        if (TryParseDate(convertedDate, out outputDate, DateType.European))
                            return true;
                    }
                }
            }
            return false;
        }

        private bool HandleRegexMatch(Match match, BaseIndexContext context, bool tryAmerican = true, bool asian = false, bool eightNumberStyle = false)
        {
            // The range length below is the non-space count of the date, plus one for Asian dates
            // to cover the day marker that group 1 leaves out.
            var date = match.Groups[1].Captures[0].ToString();

            // Do not include numeric popular characters before or after the dates.
            context.SetStringRange(-1, date.Count(c => c != ' ') + (asian ? 1 : 0));

            // Eight-digit dates have a single reading, so there is no American retry.
            if (eightNumberStyle)
            {
                return TryParseInsertEightNumberStyle(date, context, out _);
            }

            // parsedDate stays default when DateTime.TryParse fails, which triggers the retry
            // below. For example, "03/04/2015" reads as 3 April; if IsDateAmbiguous reports true,
            // 4 March is also indexed for the same range.
            var foundDates = TryParseInsertDate(date, context, out var parsedDate, DateType.European);

            // Retry as an American date when the European parse failed or the result is ambiguous
            if (tryAmerican && (parsedDate == default || parsedDate.IsDateAmbiguous()))
                foundDates |= TryParseInsertDate(date, context, out parsedDate, DateType.American);

            return foundDates;
        }

        /// <summary>
        /// American text is read with the invariant culture (month first) and everything else with
        /// nl-NL (day first). The result must also pass DateWithinBounds.
        /// </summary>
        static bool TryParseDate(string date, out DateTime outputDate, DateType dateType)
        {
            var cultureInfo = dateType == DateType.American
                ? CultureInfo.InvariantCulture
                : DutchCulture;
            return (DateTime.TryParse(date, cultureInfo, DateTimeStyles.AssumeLocal, out outputDate) &&
                    DateWithinBounds(outputDate));
        }

        enum DateType
        {
            American,
            European,
            WrittenMonth,
        }

        /// <summary>
        /// context.IndexedDates receives the plain location. This index and NotInMainOrientation
        /// receive it wrapped in a type that records which reading produced it. Nothing is inserted
        /// when the parse or the bounds check fails.
        /// </summary>
        bool TryParseInsertDate(string date, BaseIndexContext context, out DateTime outputDate, DateType dateType = DateType.European)
        {
            if (TryParseDate(date, out outputDate, dateType))
            {
                var indexedLocation = context.CreateIndexedLocation();
                context.IndexedDates.UpsertElement(outputDate, indexedLocation);

                if (dateType == DateType.American)
                    indexedLocation = new IndexedAmericanDateLocation(indexedLocation);
                else if (dateType == DateType.European)
                    indexedLocation = new IndexedEuropeanDateLocation(indexedLocation);
                else
                    indexedLocation = new IndexedWrittenMonthDateLocation(indexedLocation);

                if (!context.TextIsInMainRotation)
                {
                    IndexCollection.NotInMainOrientation.Add(indexedLocation);
                }
                Index.UpsertElement(outputDate, indexedLocation);
                return true;
            }
            return false;
        }

        bool TryParseInsertEightNumberStyle(string date, BaseIndexContext context, out DateTime outputDate)
        {
            // Uses an exact yyyyMMdd parse. Unlike TryParseInsertDate, the location is stored
            // unwrapped and is not added to NotInMainOrientation.
            if (DateTime.TryParseExact(date, "yyyyMMdd", DutchCulture, System.Globalization.DateTimeStyles.None, out outputDate) && DateWithinBounds(outputDate))
            {
                var indexedLocation = context.CreateIndexedLocation();
                context.IndexedDates.UpsertElement(outputDate, indexedLocation);
                Index.UpsertElement(outputDate, indexedLocation);
                return true;
            }
            return false;
        }

        public static bool DateWithinBounds(DateTime date)
        {
            // Accepts years strictly between 1930 and the larger of the current year plus 50 and
            // 2100. While the current year is below 2050, that is 1931 to 2099.
            return date.Year > MIN_YEAR && date.Year < Math.Max(DateTime.Now.Year + MAX_YEAR_OFFSET, MINIMUM_MAX_YEAR_BOUND);
        }

        /// <summary>
        /// Builds "day-month-year" from the groups at the given positions. The month word is
        /// lowercased and stripped by StringUtils, looked up in MonthsInAllLanguages.MonthMapping,
        /// and the mapped value is written with userCulture. Words missing from the mapping give
        /// null.
        /// </summary>
        static string ConvertWrittenMonthMatchToString(Match match, int dayPos, int monthPos, int yearPos, CultureInfo userCulture)
        {
            string day = match.Groups[dayPos].Captures[0].ToString();
            string month = match.Groups[monthPos].Captures[0].ToString();
            string year = match.Groups[yearPos].Captures[0].ToString();
            var smallyHotMonth = StringUtils.RemoveSpecialCharactersAndLowerCase(month, true, true);
            if (MonthsInAllLanguages.MonthMapping.ContainsKey(smallyHotMonth))
            {
                var monthString = MonthsInAllLanguages.MonthMapping[smallyHotMonth].ToString(userCulture);
                var timestamp = day + "-" + monthString + "-" + year;
                return timestamp;
            }
            return null;
        }

        public override bool IsEmpty()
        {
            return Index.Keys.Count == 0;
        }

        /// <summary>
        /// Pairs a written-month pattern with the group indexes of its day, month and year, since
        /// each pattern places them in a different order.
        /// </summary>
        private sealed class WrittenMonthRegex
        {
            internal Regex Regex;
            internal int DayPos, MonthPos, YearPos;
            internal WrittenMonthRegex(Regex regex, int dayPos, int monthPos, int yearPos)
            {
                Regex = regex;
                DayPos = dayPos;
                MonthPos = monthPos;
                YearPos = yearPos;
            }
        }
    }
}
