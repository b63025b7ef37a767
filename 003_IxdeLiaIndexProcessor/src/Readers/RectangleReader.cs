/*
 * Turns the contents of a page rectangle into text or amount strings by querying location indexes
 * keyed by string or decimal. ReadIndexedLocations is the shared query. It flattens an index,
 * keeps entries on the given page whose rectangles overlap the target enough on both axes, and
 * orders them top to bottom, then left to right. ReadText groups those locations into lines and
 * trims each word to the part inside the rectangle. ReadTextForTextSnip builds on ReadText and,
 * when the text looks like an amount, uses the amount index's values if their positions match the
 * text's. ReadTextForSumSnip joins the amounts found into a sum expression.
 */
namespace IxdeLia.Index.Processor.Readers
{
	using IxdeLia.Index.Processor.Models;
	using IxdeLia.Index.Processor.Utils;
	using System;
	using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Every member is static, and the two overlap constants are the only shared state.
    /// </summary>
    public class RectangleReader
    {
        /// <summary>
        /// Default Y-axis fraction, used by ReadText, ReadTextForSumSnip and as
        /// ReadIndexedLocations' default; it is larger than the X default, so the vertical check
        /// gets the stricter value.
        /// </summary>
        private const double MIN_OVERLAP_FRAC_Y = 0.5;

        /// <summary>
        /// Default X-axis fraction; ReadFullyContainedIndexedLocations replaces it with 0.95 for
        /// its stricter check.
        /// </summary>
        private const double MIN_OVERLAP_FRAC_X = 0.1;

        /// <summary>
        /// Returns the text in the rectangle formatted for writing and for the user; when the text
        /// looks like an amount and the amount index has values at the same positions, those
        /// decimal values replace the read text, joined by spaces.
        /// </summary>
        public static (string WriteValue, string Value) ReadTextForTextSnip(
            IDictionary<string, List<IndexedLocation>> stringIndex,
            IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex,
            RectangleF rectangle,
            int pageNumber,
            CultureInfo userCulture,
            CultureInfo writeCulture
            )
        {
            // Dashes are simplified first, so both LooksLikeAmount and TryProcessText see the
            // simplified text.
            var stringText = StringUtils.SimplifyDashes(ReadText(
                stringIndex,
                rectangle,
                pageNumber));

            // Stays null when the amount path is not taken and the leading-zero rule below skips
            // formatting.
            string parsedValue = null;

            if (Formatter.LooksLikeAmount(stringText, userCulture))
            {
                // Only string locations that pass the stricter 0.95 X check are compared, not
                // every location that fed stringText.
                var fullyContainedLocations = ReadFullyContainedIndexedLocations(
                    stringIndex,
                    rectangle,
                    pageNumber)
                    .Select(item => item.Rectangle)
                    .ToList();

                // With no such locations the amount index is never queried and the text falls
                // through to the formatting below.
                if (fullyContainedLocations.ToList().Count != 0)
                {
                    // The IndexValue list is kept, not just its rectangles, because its decimal
                    // keys become the output values.
                    var amountNoPartialsListValue =
                        ReadFullyContainedIndexedLocations(
                        amountNoPartialsIndex,
                        rectangle,
                        pageNumber).ToList();

                    var amountNoPartialLocations =
                        amountNoPartialsListValue.Select(item => item.Rectangle).ToList();

                    //Helps verifying that parsed location and text  location are the same 
                    var rectanglesOverlap = false;
                    // SequenceEqual compares RectangleF values by exact equality after both lists
                    // are sorted the same way, so positions must be identical, not merely close.
                    if (amountNoPartialLocations.Count == fullyContainedLocations.Count)
                    {
                        rectanglesOverlap = fullyContainedLocations.OrderBy(e => e.Y)
                            .ThenBy(e => e.X).SequenceEqual(amountNoPartialLocations.OrderBy(e => e.Y)
                            .ThenBy(e => e.X));
                    }
                    else if (fullyContainedLocations.Count > 0 && amountNoPartialLocations.Count > 0)
                    {
                        //Text is a partial so we want to just compare overlapping region of each location
                        var stringTextLocationsRegion =
                            fullyContainedLocations.Aggregate(RectangleF.Union);

                        var stringNoPartialsLocationsRegion =
                            amountNoPartialLocations.Aggregate(RectangleF.Union);

                        // With unequal counts, the two union regions are checked with a 0.95
                        // fraction, so a text and an amount split into different numbers of pieces
                        // can still be matched.
                        rectanglesOverlap = RectangleFUtils.RectanglesOverlap(
                            stringTextLocationsRegion,
                            stringNoPartialsLocationsRegion,
                            0.95f);
                    }

                    if (rectanglesOverlap == true)
                    {
                        // The write value uses the "G" format in the write culture, so the decimal
                        // separator follows the write culture, whatever the user culture is.
                        stringText = string.Join(
                            " ",
                            amountNoPartialsListValue.Select(o =>
                                o.Value.ToString("G",
                                writeCulture)));

                        // The same amounts in the user culture; returning here bypasses the
                        // leading-zero handling below.
                        parsedValue = string.Join(
                            " ",
                            amountNoPartialsListValue.Select(o => o.Value.ToString("G", userCulture)));

                        return (stringText, parsedValue);
                    }
                }
            }

            // Counts leading '0' characters, e.g. "007" gives 2, "0.5" gives 1 and "12" gives 0.
            var numZerosInFront = stringText.TakeWhile(c => c == '0').Count();

            // True when any character is neither a digit, ',' nor '.', e.g. "12 USD" or "-5".
            var dontConvertString = stringText.Any(c =>
                !char.IsDigit(c) && c != ',' && c != '.');

            // Formatting is skipped only for a purely numeric string whose leading zeros are
            // followed by a digit. For "007" there are 2 zeros, the length is 3 and stringText[2]
            // is '7', so every clause is false and ("007", null) is returned unchanged. "000"
            // fails the length test and "0.5" has '.' after its zero, so both are formatted.
            if (numZerosInFront == 0 || dontConvertString || !(stringText?.Length > numZerosInFront) ||
                !char.IsDigit(stringText[numZerosInFront]))
            {
                // parsedValue is computed first because the next call overwrites stringText;
                // swapping the two calls would feed write-formatted text into the user-culture
                // parse.
                Formatter.TryProcessText(stringText, out parsedValue, userCulture, userCulture);
                Formatter.TryProcessText(stringText, out stringText, userCulture, writeCulture);
            }

            // On the fallback path the write value is in stringText and the user value is in
            // parsedValue.
            return (stringText, parsedValue);
        }

        /// <summary>
        /// Reads the amounts inside the rectangle and joins them as a sum, formatted both in the
        /// user culture and in the write culture.
        /// </summary>
        public static (string WriteValue, string Value) ReadTextForSumSnip(
            IDictionary<decimal, List<IndexedLocation>> amountIndex,
            RectangleF rectangle,
            int pageNumber,
            CultureInfo userCulture,
            CultureInfo writeCulture)
        {
            // Default overlap fractions apply, and the Top-then-Left ordering fixes the order of
            // the terms in the sum.
            var amounts = ReadIndexedLocations(
                amountIndex,
                rectangle,
                pageNumber,
                MIN_OVERLAP_FRAC_X,
                MIN_OVERLAP_FRAC_Y)
                .ToList();

            // An empty result yields (null, null), not empty strings.
            if (amounts.Count == 0)
            {
                return (null, null);
            }

            // The capacity is only a starting guess of five characters per amount; the builder
            // grows as needed.
            var userCultureString = new StringBuilder(amounts.Count * 5);
            var writeCultureString = new StringBuilder(amounts.Count * 5);

            for (int i = 0; i < amounts.Count; i++)
            {
                // The separator goes before every term but the first: amounts 12.5 and 3 give
                // "12.5 + 3", or "12,5 + 3" in a culture with a comma decimal separator.
                userCultureString.Append((i == 0 ? "" : " + ") + amounts[i].Value.ToString("G", userCulture));
                writeCultureString.Append((i == 0 ? "" : " + ") + amounts[i].Value.ToString("G", writeCulture));
            }

            return (
                WriteValue: writeCultureString.ToString(),
                Value: userCultureString.ToString());
        }

        /// <summary>
        /// Reads the text under the rectangle with the default overlap fractions, producing one
        /// output line per grouped line of locations.
        /// </summary>
        public static string ReadText(
            IDictionary<string, List<IndexedLocation>> index,
            RectangleF rectangle,
            int pageNumber)
        {
            var locations = ReadIndexedLocations(
                index,
                rectangle,
                pageNumber,
                MIN_OVERLAP_FRAC_X,
                MIN_OVERLAP_FRAC_Y);

            return FormatLocationsByLine(locations, rectangle);
        }

        /// <summary>
        /// Reads the inside of a given rectangle and returns all indexed locations found. Note overlapping amounts are 
        /// not accounted for here since we are just getting the locations.
        /// </summary>
        /// <typeparam name="T">Index type</typeparam>
        /// <param name="index">Index to search for locations within rectangle</param>
        /// <param name="rectangle">The rectangle to search inside.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="minXOverlap">If using maximums then this is ignored.  
        ///                            Locations returned must have this much overlap in X axis.</param>
        /// <param name="minYOverlap">If using maximums then this is ignored.  
        ///                           Locations returned must have this much overlap in Y axis.</param>
        /// <param name="useMaximums">Whether the overlap is checked against the maximum instead of the fractions</param>
        /// <returns>All T objects that are found inside the rectangle.</returns>
        public static IEnumerable<IndexValue<T>> ReadIndexedLocations<T>(
            IDictionary<T, List<IndexedLocation>> index,
            RectangleF rectangle,
            int pageNumber,
            double minXOverlap = MIN_OVERLAP_FRAC_X,
            double minYOverlap = MIN_OVERLAP_FRAC_Y,
            bool useMaximums = false)
        {
            // A null index yields an empty list rather than an exception.
            if(index == null)
            {
                return new List<IndexValue<T>>();
            }

            // The query is deferred, so the index is read only when the result is enumerated, and
            // each enumeration runs the filters again. Each location's rectangle is computed once
            // by ToRectangleF and reused by both axis filters and the sort. A location listed
            // under several keys appears once per key.
            return (from kvp in index
                    from loc in kvp.Value
                    select IndexValue.Create(
                        kvp.Key,
                        loc,
                        loc.ToRectangleF()))
                    .Where(iv => iv.IndexedLocation.PageNumber == pageNumber)
                    .Where(iv => !useMaximums ?
                        NumberUtils.CoordsOverlap(iv.Rectangle.Left, iv.Rectangle.Right, rectangle.Left, rectangle.Right, minXOverlap) :
                        NumberUtils.CoordsOverlapWithMaximum(iv.Rectangle.Left, iv.Rectangle.Right, rectangle.Left, rectangle.Right))
                    .Where(iv => !useMaximums ?
                        NumberUtils.CoordsOverlap(iv.Rectangle.Top, iv.Rectangle.Bottom, rectangle.Top, rectangle.Bottom, minYOverlap) :
                        NumberUtils.CoordsOverlapWithMaximum(iv.Rectangle.Top, iv.Rectangle.Bottom, rectangle.Top, rectangle.Bottom))
                    .OrderBy(iv => iv.Rectangle.Top)
                    .ThenBy(iv => iv.Rectangle.Left);
        }

        /// <summary>
        /// Runs the same query with 0.95 for X and 0.5 for Y; the float literals widen to the
        /// double parameters.
        /// </summary>
        private static IEnumerable<IndexValue<T>> ReadFullyContainedIndexedLocations<T>(
            IDictionary<T, List<IndexedLocation>> index,
            RectangleF rectangle,
            int pageNumber)
        {
            return ReadIndexedLocations(
                index,
                rectangle,
                pageNumber,
                0.95f,
                0.5f,
                false);
        }

        /// <summary>
        /// For each "line" in the data set, try to recreate the words by concatenating the characters.
        /// Characters of a location that fall outside the provided rectangle are cut off.
        /// </summary>
        private static string FormatLocationsByLine<T>(IEnumerable<IndexValue<T>> locations, RectangleF fullRectangle)
        {
            // IndexUtils.GroupLocationsByLine decides which locations share a line, and lines are
            // emitted in the order it returns them.
            var lines = IndexUtils.GroupLocationsByLine(locations);
            var words = new List<string>();
            for (int i = 0; i < lines.Count; i++)
            {
                words.AddRange(lines[i].Select(iv => GetWordForPartialLocation(
                    iv.IndexedLocation.Text, iv.Rectangle, iv.Rectangle.Intersection(fullRectangle))));
                // "\r\n" is added only between lines and never after the last, so a single line
                // has no line break.
                if (i + 1 < lines.Count)
                {
                    words.Add("\r\n");
                }
            }

            return StringUtils.JoinWords(words);
        }

        private static string GetWordForPartialLocation(string text, RectangleF locationRectangle, RectangleF overlap)
        {
            // The overlap bounds are clamped to the location's own edges, so the offsets computed
            // below stay within 0 to Width.
            double overlapLeft = Math.Max(locationRectangle.Left, overlap.Left);
            double overlapRight = Math.Min(locationRectangle.Right, overlap.Right);

            var start = -1;
            var end = -1;
            if (StringUtils.IsRightToLeft(text))
            {
                // The text is reversed so that character positions run in the same left-to-right
                // direction as the offsets measured from locationRectangle.Left.
                var charArray = text.ToCharArray();
                Array.Reverse(charArray);
                var rtlText = new string(charArray);

                start = StringUtils.GetCharAtRectangleEdge(rtlText, locationRectangle.Width,
                    overlapLeft - locationRectangle.Left, onLeft: true);
                end = StringUtils.GetCharAtRectangleEdge(rtlText, locationRectangle.Width,
                    overlapRight - locationRectangle.Left, onLeft: false);

                // A start of -1 means no character lies inside the overlap, so the word
                // contributes an empty string.
                if (start == -1)
                {
                    return "";
                }

                // Reverse again
                var firstStart = start;
                // The reversed indexes are mirrored back, and firstStart keeps the reversed start
                // before it is overwritten; e.g. in a 5-character word, reversed indexes 0..2
                // become 2..4 in the original text.
                start = text.Length - end - 1;
                end = text.Length - firstStart - 1;
            }
            else
            {
                start = StringUtils.GetCharAtRectangleEdge(text, locationRectangle.Width,
                    overlapLeft - locationRectangle.Left, onLeft: true);

                if (start == -1)
                {
                    return "";
                }

                end = StringUtils.GetCharAtRectangleEdge(text, locationRectangle.Width,
                    overlapRight - locationRectangle.Left, onLeft: false);
            }

            // The length is capped at text.Length - start so the substring cannot overrun: start 1
            // and end 7 on "12345" give length min(7, 4) = 4, which yields "2345".
            return text.Substring(start, Math.Min(end - start + 1, text.Length - start));
        }
    }
}
