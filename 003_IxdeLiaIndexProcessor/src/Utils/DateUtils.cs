/*
 * Reads years out of text and judges whether a parsed date could have its day and month swapped.
 * The valid year range is fixed once, at type initialization, as fifteen years either side of the
 * current year.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class DateUtils
    {
        /// <summary>
        /// Year groups sit at the odd group numbers 3 to 13. "20212020" yields 2021 and 2020,
        /// "20210315" yields 2021, and "19991" yields 1999.
        /// </summary>
        private static readonly Regex yearRegex = new Regex(
            @"\b((?# 2 years)(((19|20)\d{2})((19|20)\d{2}))|(?# Year with day/month behind)((19|20)\d{2})\d{4}|(?# Year with day/month before)\d{4}((19|20)\d{2})|(?# Single year with footnote)((19|20)\d{2})\d|(?# Single year)((19|20)\d{2}))\b");

        private static readonly int MIN_YEAR = DateTime.Now.Year - 15;
        private static readonly int MAX_YEAR = DateTime.Now.Year + 15;

        internal static bool DateCreatedFromShortDateFormat(DateTime date)
        {
            // Milliseconds are not checked.
            return date.Hour == 0 && date.Minute == 0 && date.Second == 0;
        }

        internal static List<int> ParseYearInText(string input)
        {
            // this will never parse sequences of years separated by non-word characters, like 2021 - 2020
            if (string.IsNullOrEmpty(input)) return new List<int>();
            List<int> years = new List<int>();
            Match match = yearRegex.Match(input);
            if (match.Success)
            {
                // Only the first match is read. Groups from untaken branches are empty, so they
                // fail int.TryParse and are skipped.
                for (int index = 3; index <= 13; index += 2)
                {
                    if (int.TryParse(match.Groups[index].ToString(), out int yr)) years.Add(yr);
                }
            }

            return years;
        }

        internal static bool WithinValidYearRange(decimal year)
        {
            return year >= MIN_YEAR && year <= MAX_YEAR;
        }

        internal static bool IsDateAmbiguous(DateTime date, IndexedLocation location)
        {
            if (location != null && !string.IsNullOrEmpty(location.Text) &&
                DateIndex.EightNumberRegex.IsMatch(location.Text)) return false;
            if (location != null && !string.IsNullOrEmpty(location.Text) &&
                DateIndex.YearFirstRegex.IsMatch(location.Text)) return false;
            return IsDateAmbiguous(date);
        }

        internal static bool IsDateAmbiguous(this DateTime date)
        {
            // A day of 12 or less could be a month. So 3 May (might be 5 March) is ambiguous, 5
            // May reads the same both ways, and 13 May cannot swap.
            if (date.Day <= 12 && date.Day != date.Month)
            {
                return true;
            }

            return false;
        }
    }
}
