/*
 * Date and year helpers for text found in documents. They pull years out of a token, range-check a
 * year against the current year, judge whether day and month could be swapped, and parse compact
 * timestamps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.Utils
{
    public static class DateUtils
    {
        /// <summary>
        /// The alternatives are tried left to right: two joined years, a year followed by four
        /// digits, four digits followed by a year, a year plus one footnote digit, then a lone
        /// year. Each year starts with 19 or 20.
        /// </summary>
        private static readonly Regex yearRegex = new Regex(@"\b((?# 2 years)(((19|20)\d{2})((19|20)\d{2}))|(?# Year with day/month behind)((19|20)\d{2})\d{4}|(?# Year with day/month before)\d{4}((19|20)\d{2})|(?# Single year with footnote)((19|20)\d{2})\d|(?# Single year)((19|20)\d{2}))\b");
        /// <summary>
        /// Both bounds are fixed once, when the type is first used, at 15 years either side of the
        /// then current year. WithinValidYearRange includes both bounds.
        /// </summary>
        private static readonly int MIN_YEAR = DateTime.Now.Year - 15;
        private static readonly int MAX_YEAR = DateTime.Now.Year + 15;

        // Whether a date was created from a simple dd-MM-yyyy date format without a time.
        // Used to determine whether a date created from a short date format can be used as an indication that it has a specific format.
        public static bool DateCreatedFromShortDateFormat(DateTime date) => date.Hour == 0 && date.Minute == 0 && date.Second == 0;

        public static List<int> ParseYearInText(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<int>();
            }

            var detectedYears = new List<int>();
            var match = yearRegex.Match(input);

            // Only the first match in the input is used. Groups of alternatives that did not match
            // are empty and fail TryParse, so the result holds two years for the joined case and
            // one otherwise. Example: 19992000 gives [1999, 2000], and 19991 gives [1999].
            if (match.Success)
            {
                // grab year from groups 3 and 5 (2 years), 7 (year behind), 9 (year before), 11 (footnote), 13 (single year)
                for (int i = 3; i <= 13; i += 2)
                {
                    if (int.TryParse(match.Groups[i].ToString(), out int parsedYear))
                    {
                        detectedYears.Add(parsedYear);
                    }
                }
            }
            return detectedYears;
        }

        public static bool WithinValidYearRange(this decimal year) => year >= MIN_YEAR && year <= MAX_YEAR;

        /// <summary>
        /// If the location's text matches either DateIndex pattern, the date counts as unambiguous;
        /// otherwise the day and month check decides.
        /// </summary>
        public static bool IsDateAmbiguous(DateTime date, IndexedLocation location)
        {
            if (location != null && !string.IsNullOrEmpty(location.Text))
            {
                if (DateIndex.EightNumberRegex.IsMatch(location.Text))
                {
                    return false;
                }
                if (DateIndex.YearFirstRegex.IsMatch(location.Text))
                {
                    return false;
                }
            }

            return IsDateAmbiguous(date);
        }

        /// <summary>
        /// A date is ambiguous when swapping day and month gives another valid date: the day is at
        /// most 12 and differs from the month. Example: 3 April is ambiguous, but 13 April and 5
        /// May are not.
        /// </summary>
        public static bool IsDateAmbiguous(DateTime date) => date.Day <= 12 && date.Day != date.Month;

        public static DateTime ParseDate(this string dateString)
        {
            string format = "yyyyMMddTHHmmss";

            if (DateTime.TryParseExact(dateString, format, null, DateTimeStyles.None, out DateTime parsedDate))
            {
                return parsedDate;
            }
            else
            {
                return DateTime.Now;
            }
        }
    }
}
