/*
 * Finds the line of header words for a table from per-page string and amount indexes, and compares
 * tables by those headers. TryGetTableHeaders scans candidate lines between this table's data top
 * and the bottom of the nearest table before it, keeping the first line that spans enough columns,
 * overlaps the table horizontally by more than 75% and is not mostly amounts. HeadersAreSimilar
 * compares the header sets of two tables, while TryGetTableHeadersWithReference steps over up to
 * five lines looking for one that shares a text with reference headers. Both index arrays are
 * addressed by the table's page number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Utils;

namespace QualeZo.TableDetection
{
    public class TableHeaderDetectionService
    {
        private readonly IndexForPage<string>[] stringsByPage;
        private readonly IndexForPage<decimal>[] amountsByPage;

        public TableHeaderDetectionService(IndexForPage<string>[] stringsByPage, IndexForPage<decimal>[] amountsByPage)
        {
            this.stringsByPage = stringsByPage;
            this.amountsByPage = amountsByPage;
        }

        /// <summary>
        /// Used to determine if two tables are probably related based on their headers.
        /// </summary>
        public bool HeadersAreSimilar(Table tableA, Table tableB, List<Table> allTables)
        {
            var headersA = TryGetTableHeaders(tableA, allTables);
            var headersB = TryGetTableHeaders(tableB, allTables);

            // Counts headers of B whose text also appears in A.
            var matchingHeaders = headersB.Count(h1 => headersA.Any(h2 => h1.Value == h2.Value));

            // A geometric-mean ratio: 5 matches between 4 and 9 headers gives 5 / 6 ≈ 0.83, so
            // similar; if either list is empty the result is NaN and the comparison returns false.
            var matchPercent = matchingHeaders / Math.Sqrt((double)headersA.Count * headersB.Count);

            return matchPercent > 0.7;
        }

        public List<IndexValue<string>> TryGetTableHeaders(Table table, List<Table> allTables = null, bool findOnlyUnique = true)
        {
            var tableBounds = table.GetDataBounds();
            var amountsOnPage = amountsByPage[table.PageNumber].ToIndexValues();
            var linesPotentialHeader = new List<IndexValue<string>>();
            // Strings are sorted by descending Top, so scans start from the largest Y values.
            var orderedStringsOnPage = stringsByPage[table.PageNumber].ToIndexValues().OrderByDescending(iv => iv.Rectangle.Top).ToList();

            // Find all distinct potential header lines, from top to bottom, and see if any of them match the header criteria
            var tablesOnSamePage = allTables?.Where(t => t.PageNumber == table.PageNumber)
                .Select(t => t.GetDataBounds()).ToList();
            // Stays 0 when allTables is null, so any position below the table's Top can qualify.
            var previousTableBottom = GetPreviousTableBottom(tableBounds, tablesOnSamePage);

            // Candidate lines are the distinct middle Y values of strings strictly between the
            // previous table's bottom and this table's top, kept in descending order.
            var headerPositions = orderedStringsOnPage
                .Select(str => str.Rectangle.MiddleY())
                .Distinct()
                .Where(pos => pos < tableBounds.Top && pos > previousTableBottom)
                .ToList();

            foreach (var pos in headerPositions)
            {
                var potentialHeaders = GetLineAtOrAboveYPosition(orderedStringsOnPage, pos);

                if (potentialHeaders.Any() && MatchesHeaderCriteria(potentialHeaders, table, tableBounds, amountsOnPage))
                {
                    // The first qualifying line wins; if none qualifies, an empty list is
                    // returned.
                    linesPotentialHeader = potentialHeaders;
                    break;
                }
            }

            // With the default, repeated texts are dropped: a line "Amount Amount Date" yields
            // only "Date".
            if (findOnlyUnique)
                linesPotentialHeader = FindUnique(linesPotentialHeader);

            return linesPotentialHeader;
        }

        /// <summary>
        /// Picks the column with the smallest horizontal gap to the word; ties go to the earlier
        /// column, and a table without columns yields -1.
        /// </summary>
        public int FindNearestColumn(Table table, IndexValue<string> headerWord)
        {
            var minDistance = float.MaxValue;
            var columns = table.Columns;
            var columnIndex = -1;
            for (var i = 0; i < columns.Count; i++)
            {
                var rectangle = columns[i].GetRectangle();
                var distance = GetXDistance(rectangle, headerWord);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    columnIndex = i;
                }
            }

            return columnIndex;
        }

        private float GetXDistance(RectangleF columnRectangle, IndexValue<string> headerWord)
        {
            var headerRect = headerWord.Rectangle;

            if (headerRect.Left > columnRectangle.Right)
                return headerRect.Left - columnRectangle.Right;

            if (headerRect.Right < columnRectangle.Left)
                return columnRectangle.Left - headerRect.Right;

            // Any horizontal overlap counts as distance 0, regardless of vertical position.
            return 0;
        }

        private bool MatchesHeaderCriteria(List<IndexValue<string>> potentialHeaders, Table table, RectangleF tableBounds, List<IndexValue<decimal>> amountsOnPage)
        {
            var potentialHeaderRectangle = RectangleFUtils.Union(potentialHeaders.Select(iv => iv.Rectangle));
            var headerRectOverlapsEnough = RectangleFUtils.XOverlapMoreThan(potentialHeaderRectangle, tableBounds, 0.75);

            var headersCoverEnoughColumns = CoversEnoughColumns(table, potentialHeaders);

            return (headersCoverEnoughColumns && headerRectOverlapsEnough && !IsAmountsLine(potentialHeaders, amountsOnPage));
        }

        private bool CoversEnoughColumns(Table table, List<IndexValue<string>> potentialHeaders)
        {
            // A line must reach at least 2 distinct columns and half of all columns by integer
            // division: 5 columns need 2, 7 need 3.
            var columnsCovered = potentialHeaders.Select(h => FindNearestColumn(table, h)).Distinct().ToList().Count;
            if (columnsCovered < 2)
                return false;

            var columnsInTable = table.Columns.Count;
            return columnsCovered >= columnsInTable / 2;
        }

        /// <summary>
        /// Finds headers that also match the given reference headers.
        /// </summary>
        public List<IndexValue<string>> TryGetTableHeadersWithReference(Table table, List<IndexValue<string>> referenceHeaders)
        {
            var linesHeader = new List<IndexValue<string>>();
            var orderedStringsOnPage = stringsByPage[table.PageNumber].ToIndexValues().OrderByDescending(iv => iv.Rectangle.Top).ToList();
            // Examines at most five lines before giving up with the last line tried.
            var maxIterations = 5;
            var yPos = table.GetDataBounds().Top;

            for (var i = 0; i < maxIterations; i++)
            {
                var lineStrings = GetLineAtOrAboveYPosition(orderedStringsOnPage, yPos).ToList();
                linesHeader = FindUnique(lineStrings);

                // Stops at the first line sharing any text with the reference headers after
                // duplicates are removed.
                if (referenceHeaders.Select(h => h.Value).Intersect(linesHeader.Select(h => h.Value)).Any())
                {
                    break;
                }

                // Moves the next search to the first string whose Top lies beyond the lowest Top on
                // the current line, stopping when no such string remains.
                var lineTop = lineStrings.Min(h => h.Rectangle.Top);
                var nextTops = orderedStringsOnPage.Where(str => str.Rectangle.Top < lineTop).Select(str => str.Rectangle.Top).ToList();
                if (!nextTops.Any())
                {
                    break;
                }

                yPos = nextTops.First();
            }

            return linesHeader;
        }

        private float GetPreviousTableBottom(RectangleF table, List<RectangleF> tablesOnSamePage)
        {
            // A strip with the table's X extent from Y 0 to the table's top; only tables
            // intersecting it can bound the header search.
            var overlapCheckRect = new RectangleF(table.X, 0, table.Width, table.Top);

            if (tablesOnSamePage == null)
            {
                return 0;
            }

            var previousTableBottom = 0f;
            foreach (var tableOnSamePage in tablesOnSamePage)
            {
                // Keeps the largest Bottom that still lies below this table's Top.
                if (tableOnSamePage.IntersectsWith(overlapCheckRect) && tableOnSamePage.Bottom > previousTableBottom && tableOnSamePage.Bottom < table.Top)
                {
                    previousTableBottom = tableOnSamePage.Bottom;
                }
            }

            return previousTableBottom;
        }

        private List<IndexValue<string>> GetLineAtOrAboveYPosition(IEnumerable<IndexValue<string>> orderedStringsOnPage, float yPos)
        {
            // Seeds the line with the first string, in descending Top order, whose Top is at or
            // below yPos.
            var firstHeaderString = orderedStringsOnPage.First(str => str.Rectangle.Top <= yPos);
            // Strings overlapping the seed vertically by more than 90% form the line, sorted left
            // to right.
            return orderedStringsOnPage.Where(str => str.Rectangle.YOverlapMoreThan(firstHeaderString.Rectangle, 0.9f))
                .OrderBy(iv => iv.Rectangle.Left).ToList();
        }

        private List<IndexValue<string>> FindUnique(List<IndexValue<string>> headers)
        {
            // Keep headers that don't occur twice
            return headers.Where(h1 => headers.Count(h2 => h2.Value == h1.Value) == 1).ToList();
        }

        private bool IsAmountsLine(List<IndexValue<string>> line, List<IndexValue<decimal>> amountsOnPage)
        {
            // A word counts as an amount when it overlaps an amount rectangle by more than 95% on
            // both axes; 3 of 4 such words (0.75) mark the line as amounts.
            return (double)line.Count(word => amountsOnPage.Any(amount =>
                               word.Rectangle.XOverlapMoreThan(amount.Rectangle, 0.95) && word.Rectangle.YOverlapMoreThan(amount.Rectangle, 0.95      ))) / line.Count > 0.7;
        }
    }
}
