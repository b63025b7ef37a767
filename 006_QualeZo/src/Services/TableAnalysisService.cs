/*
 * Finds tables of numeric amounts on document pages, using per-page indexes of amounts and
 * strings, and later attaches column headers and row labels taken from nearby text. FindTables
 * splits both indexes by page and runs FindTablesOnPage on each page in parallel. A page's words
 * that contain letters become blocking rectangles, and amounts lying inside such text lines are
 * dropped. FindTablesForIndices then grows candidate tables from the amount columns returned by
 * the column service, merges and splits them, and removes a trailing page number. The enrichment
 * methods are called separately on a finished Table. The page tasks share only the readonly
 * fields, including one NoteDetector.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Services.Columns;
using QualeZo.Utils;

namespace QualeZo.Services;

public class TableAnalysisService : ITableAnalysisService
{
    /// <summary>
    /// Exact strings treated as empty-cell markers. They contain letters but are kept out of the
    /// blocking text, and they are rejected as column headers in WordsContainValidHeader.
    /// </summary>
    private readonly string[] EMPTY_CELL_INDICATORS = { "n/a", "N/A", "na" };
    /// <summary>
    /// Horizontal margin in page units. It is added on each side of an amount when testing it
    /// against text, and it is also the largest gap allowed when ExtendLineLeft joins header words.
    /// </summary>
    private const int SENTENCE_X_ALLOWANCE = 8;
    /// <summary>
    /// A candidate table is accepted when its seed plus its candidates reach this count, and tables
    /// with fewer cells are dropped after merging and splitting. For example, a seed plus 3
    /// candidates gives 4 and is accepted.
    /// </summary>
    private const int MIN_AMOUNTS_IN_TABLE = 4;
    private readonly IColumnAnalysisService columnAnalysisService;
    private readonly INoteDetector noteDetector;

    /// <summary>
    /// Optional predicate given the page's amount index and a position in it. Returning false
    /// removes that amount before columns are searched.
    /// </summary>
    public delegate bool AmountFilter(IndexForPage<decimal> amountsOnPage, int index);

    public TableAnalysisService(IColumnAnalysisService columnAnalysisService)
    {
        this.columnAnalysisService = columnAnalysisService;
        // Created here rather than injected. It is used only to keep numbers carrying footnote
        // marks out of the blocking text.
        noteDetector = new NoteDetector();
    }

    public List<Table> FindTables(
        IDictionary<decimal, List<IndexedLocation>> amountIndex,
        IDictionary<string, List<IndexedLocation>> stringIndex,
        HashSet<IndexedLocation> notInMainOrientation,
        Document document)
    {
        var amountIndexByPage = IndexUtils.SortIndexByPage(amountIndex, notInMainOrientation, document);
        var stringIndexByPage = IndexUtils.SortIndexByPage(stringIndex, notInMainOrientation, document, false);

        return FindTables(amountIndexByPage, stringIndexByPage);
    }

    public List<Table> FindTables(
        IndexForPage<decimal>[] amountIndexByPage,
        IndexForPage<string>[] stringIndexByPage)
    {
        var resultsBag = new ConcurrentBag<Table>();

        // Page arrays are indexed by page number and the loop starts at 1, so element 0 is never
        // read. Tables from all pages are collected in a ConcurrentBag, so the returned list has
        // no defined order across pages.
        Parallel.For(1, amountIndexByPage.Length, page =>
        {
            try
            {
                var tablesOnPage = FindTablesOnPage(amountIndexByPage[page], stringIndexByPage[page], page);

                foreach (var t in tablesOnPage)
                {
                    resultsBag.Add(t);
                }
            }
            catch (Exception ex)
            {
                // An exception on one page is logged, when a logger is set, and that page
                // contributes no tables. The other pages still run, and FindTables does not
                // rethrow.
                CoreGlobals.Logger?.Error($"{nameof(FindTables)} -> {nameof(Parallel)}.{nameof(Parallel.For)}", ex);
            }
        });

        return resultsBag.ToList();
    }

    public List<Table> FindTablesOnPage(
        IndexForPage<decimal>? amountIndexByPage,
        IndexForPage<string>? stringIndexByPage,
        int pageNumber,
        AmountFilter? amountFilter = null
    )
    {
        // A null entry means the page has nothing indexed, so no tables are returned for it.
        if (amountIndexByPage == null || stringIndexByPage == null)
        {
            return new List<Table>();
        }

        var rectanglesWithText = new List<RectangleF>();

        // A string blocks table growth only if it has a letter, is not an empty-cell marker or a
        // footnoted number, and lies in the main orientation. Without the marker check, "n/a"
        // would count as text and cut tables apart.
        for (var i = 0; i < stringIndexByPage.Values.Count; i++)
        {
            if (stringIndexByPage.Values[i].Any(char.IsLetter) &&
                !EMPTY_CELL_INDICATORS.Contains(stringIndexByPage.Values[i]) &&
                !noteDetector.IsNumberWithFootnote(stringIndexByPage.Values[i]) &&
                !stringIndexByPage.NotInMainOrientation.Contains(stringIndexByPage.IndexedLocations[i]))
            {
                rectanglesWithText.Add(stringIndexByPage.IndexedLocations[i].ToRectangleF());
            }
        }

        // Remove amounts that are part of a text block, including the block itself. This is not really
        // what we want to do, but it is an easier way to handle paragraphs that contains numbers
        var indicesWithoutTextBlocks = Enumerable.Range(0, amountIndexByPage.Count).Where(i =>
        {
            // The test box is widened by SENTENCE_X_ALLOWANCE on both sides but covers only the
            // middle half of the amount's height, so text on the neighbouring line does not count.
            // Example: Left 100, Top 200, Width 40, Height 12 gives X 92, Y 203, Width 56, Height
            // 6.
            RectangleF rectWithMargin =
                new(amountIndexByPage.IndexedLocations[i].Left - SENTENCE_X_ALLOWANCE,
                    amountIndexByPage.IndexedLocations[i].Top + amountIndexByPage.IndexedLocations[i].Height / 4,
                    amountIndexByPage.IndexedLocations[i].Width + SENTENCE_X_ALLOWANCE * 2,
                    amountIndexByPage.IndexedLocations[i].Height / 2);

            // An amount survives only if the optional filter accepts it and no text rectangle
            // touches its widened box, which drops numbers written inside sentences.
            return (amountFilter == null || amountFilter(amountIndexByPage, i)) &&
                    !rectanglesWithText.Any(rect => rect.IntersectsWith(rectWithMargin));
        }).ToList();

        return FindTablesForIndices(amountIndexByPage, stringIndexByPage, rectanglesWithText, indicesWithoutTextBlocks, pageNumber);
    }

    private List<Table> FindTablesForIndices(
        IndexForPage<decimal> amountIndexByPage,
        IndexForPage<string> stringIndexByPage,
        List<RectangleF> blockingText,
        List<int> indices,
        int pageNumber)
    {
        // Find all columns of amounts on page
        var cols = columnAnalysisService.FindColumns(amountIndexByPage, stringIndexByPage, indices).ToArray();

        if (!cols.Any())
        {
            return new List<Table>();
        }

        // These bounds cap how far ExpandTable can grow. maxRight comes from the cells of the last
        // column only, while the top and bottom bounds come from every column.
        var maxRight = cols.Last().Max(c => c.Rectangle.Right);
        var maxBottom = cols.Max(col => col.Max(c => c.Rectangle.Bottom));
        var minTop = cols.Min(col => col.Min(c => c.Rectangle.Top));

        var extendedTablesFromCols = new List<CellContainer>();

        // Keep track of already used amounts
        var allFoundAmounts = new List<AmountCell>();


        // Loop through each column
        for (var i = 0; i < cols.Length; i++)
        {
            // Loop through each amount, to start building a table from values (amounts) intersecting the column build by amounts
            while (cols[i].Count > 0)
            {
                // Each pass takes the first remaining amount of column i as the seed and removes
                // it from the column, so the while loop always ends. If the seed's table is
                // rejected, the seed is simply dropped.
                var currentTable = new CellContainer();

                var amount = cols[i][0];
                currentTable.Add(amount);
                cols[i].Remove(amount);
                var amountRect = amount.Rectangle;

                // A seed that looks like a header year is recorded in allFoundAmounts and starts
                // no table. These recorded amounts later block merges in MergeTablesByColumns.
                if (IsYearInHeader(amountIndexByPage, stringIndexByPage, amount))
                {
                    allFoundAmounts.Add(amount);
                    continue;
                }

                // Two growth orders are tried from the same seed. Right-first grows along the
                // seed's own line before going down, while down-first grows along the seed's
                // column before going right, so they can enclose different amounts.
                var expandedTableRect = ExpandTable(amountRect, maxRight, maxBottom, minTop, blockingText);
                var expandedReverseTableRect =
                    ExpandTable(amountRect, maxRight, maxBottom, minTop, blockingText, true);

                // The algorithm must be improved for cases where the same amount is found in several tables.
                // E.g there is a date-column that can be matched both with an European and an American table
                List<(int, AmountCell)> tableCandidate1 = new(); // expand right first then down
                List<(int, AmountCell)> tableCandidate2 = new(); // expand down and then right

                // Only column i and the columns after it are scanned, because earlier columns were
                // already emptied. ToList copies each column, so nothing is changed while it is
                // being iterated; header-year amounts found here stay in their column.
                for (var j = i; j < cols.Length; j++)
                {
                    foreach (var newAmount in cols[j].ToList())
                    {
                        // exclude potential header-years
                        if (IsYearInHeader(amountIndexByPage, stringIndexByPage, newAmount))
                        {
                            allFoundAmounts.Add(newAmount);
                            continue;
                        }

                        var newAmountRect = newAmount.Rectangle;
                        // An amount joins a candidate only if it touches the grown rectangle and
                        // the union of the two boxes, padded by 1, touches no blocking text.
                        if (newAmountRect.IntersectsWith(expandedTableRect))
                        {
                            var amountAddedRect = RectangleFExtensions.Union(expandedTableRect, newAmountRect);
                            if (!blockingText.Any(blocking => blocking.IntersectsWithPadding(amountAddedRect, 1)))
                            {
                                tableCandidate1.Add((j, newAmount));
                            }
                        }

                        if (newAmountRect.IntersectsWith(expandedReverseTableRect))
                        {
                            var amountAddedRect = RectangleFExtensions.Union(expandedReverseTableRect, newAmountRect);
                            if (!blockingText.Any(blocking => blocking.IntersectsWithPadding(amountAddedRect, 1)))
                            {
                                tableCandidate2.Add((j, newAmount));
                            }
                        }
                    }
                }

                // The candidate with more amounts wins, and a tie goes to the right-first
                // candidate.
                var bestTableCandidate = tableCandidate1.Count >= tableCandidate2.Count
                    ? tableCandidate1
                    : tableCandidate2;

                // The +1 counts the seed. Accepted amounts are removed from their columns, so they
                // can neither seed nor join a later table; rejected candidates stay available.
                if (bestTableCandidate.Count + 1 >= MIN_AMOUNTS_IN_TABLE)
                {
                    foreach (var (colIndex, xAmount) in bestTableCandidate)
                    {
                        currentTable.Add(xAmount);
                        cols[colIndex].Remove(xAmount);
                    }

                    extendedTablesFromCols.Add(currentTable);
                }
            }
        }

        extendedTablesFromCols = extendedTablesFromCols.Where(table => table.Count > 0).ToList();

        MergeOverlappingTables(extendedTablesFromCols, blockingText);

        // Header-year amounts and all text rectangles together act as obstacles when tables are
        // joined by columns.
        var allAmountRects = allFoundAmounts.Select(cell => cell.Rectangle).ToList();
        allAmountRects.AddRange(blockingText);

        // Merge tables if to one is a single column/row of the other and when there is no overlap of uncovered amounts.
        MergeTablesByColumns(extendedTablesFromCols, allAmountRects);

        // Splits tables on year rows if the years are consecutive
        SplitOnYearRows(extendedTablesFromCols);

        // Remove possible remaining page-numbers at the last column
        var resultTables = extendedTablesFromCols.Where(table => table.Count >= MIN_AMOUNTS_IN_TABLE).Select(
            table =>
            {
                var table1 = new Table(table, pageNumber);
                return table1;
            }).ToList();

        foreach (var t in resultTables)
        {
            FilterOutPossiblePageNumber(t);
        }

        return resultTables;
    }

    private void SplitOnYearRows(List<CellContainer> tables)
    {
        // The loop runs over a copy because split results are appended to tables while it runs.
        // Appended fragments are not split again.
        foreach (var extendedField in tables.ToList())
        {
            List<IGrouping<int, TableCell>> rows = extendedField
                .GroupBy(cell => cell.Row)
                .OrderBy(group => group.Key)
                .ToList();

            List<CellContainer> splitTables = new();
            var currentTable = new CellContainer();

            for (int i = 0; i < rows.Count; i++)
            {
                // A row counts as a year row when it has more than one cell and every value is in
                // the valid year range. It starts a new table only if the years are close enough:
                // 2021 and 2022 differ by 1, which is within the 2 cells, so it splits; 2015 and
                // 2020 differ by 5, so it does not.
                if (rows[i].Count() > 1 &&
                    rows[i].All(cell => DateUtils.WithinValidYearRange(((AmountCell)cell).Value)))
                {
                    var maxYear = rows[i].Max(cell => ((AmountCell)cell).Value);
                    var minYear = rows[i].Min(cell => ((AmountCell)cell).Value);

                    if (maxYear - minYear <= rows[i].Count())
                    {
                        // The rows gathered so far close the current table, and the year row heads
                        // the next one. A year row in the first position produces an empty first
                        // fragment, which is dropped later by the size filter.
                        splitTables.Add(currentTable);
                        currentTable = new CellContainer();
                        currentTable.AddRange(rows[i]);
                    }
                    else
                    {
                        currentTable.AddRange(rows[i]);
                    }
                }
                else
                {
                    currentTable.AddRange(rows[i]);
                }
            }

            splitTables.Add(currentTable);

            if (splitTables.Count > 1)
            {
                tables.Remove(extendedField);

                foreach (var split in splitTables)
                {
                    tables.Add(split);
                }
            }
        }
    }

    private void MergeOverlappingTables(List<CellContainer> tables, List<RectangleF> blockingRects)
    {
        if (tables.Count <= 1)
        {
            return;
        }

        // Larger tables come first and each one tries to absorb every smaller one. Only the
        // CellContainer objects change here, never the tables list itself.
        var sorted = tables
            .Where(table => table.Count > 0)
            .OrderByDescending(table => table.Count)
            .ToList();

        for (var i = 0; i < sorted.Count(); i++)
        {
            var ii = sorted[i];
            if (i + 1 >= sorted.Count())
            {
                return;
            }

            for (var j = i + 1; j < sorted.Count; j++)
            {
                var jj = sorted[j];
                ii.TryMergeOverlapping(jj, blockingRects);
            }
        }
    }

    public void MergeTablesByColumns(List<CellContainer> tables, List<RectangleF> blockingRects)
    {
        // Empty tables are skipped, and the rest are ordered by their leftmost cell, rightmost
        // table first. Each table then tries a column-wise merge with every table after it, and
        // blockingRects prevents merges across obstacles.
        var sorted = tables
            .Where(table => table.Count > 0)
            .OrderByDescending(table => table.Min(t => t.Rectangle.Left))
            .ToList();

        for (var i = 0; i < sorted.Count(); i++)
        {
            var ii = sorted[i];
            if (i + 1 >= sorted.Count())
            {
                return;
            }

            for (var j = i + 1; j < sorted.Count; j++)
            {
                var jj = sorted[j];
                ii.TryMergeNonOverlappingByColumns(jj, blockingRects);
            }
        }
    }

    private void FilterOutPossiblePageNumber(Table table)
    {
        // The column check comes first, and the row check runs only if no column was removed, so
        // at most one column or one row goes.
        var columnIndexWithOnlyPageNumber = FindRowOrColumnWithPageNumberOnly(table.Columns);

        if (columnIndexWithOnlyPageNumber != -1)
        {
            table.RemoveColumn(columnIndexWithOnlyPageNumber);
            return;
        }

        List<RowOrColumn> rows = table.Rows;
        var rowIndexWithOnlyPageNumber = FindRowOrColumnWithPageNumberOnly(rows);

        if (rowIndexWithOnlyPageNumber != -1)
        {
            table.RemoveRow(rowIndexWithOnlyPageNumber);
        }
    }

    /// <summary>
    /// Finds a row or column that only contains one number that may be a page-number. I.e containing
    /// only an integer less than 500, and skips any number with a decimal component or fraction.
    /// </summary>
    /// <param name="rowsOrColumns">The list of rows or columns to process.</param>
    /// <returns>If a number is found, the index of the row or column. If not, <c>-1</c>.</returns>
    private int FindRowOrColumnWithPageNumberOnly(List<RowOrColumn> rowsOrColumns)
    {
        // Check if the possible number column with page-number has a header, i.e. it has at least 2 columns
        if (rowsOrColumns.Count <= 1 || rowsOrColumns.Last().Cells.Count != 1)
        {
            return -1;
        }

        // Remove it if it is a integer smaller than 500, but skip if it might be a fraction
        if (rowsOrColumns.Last().Cells[0] is AmountCell amountCell)
        {
            if (amountCell.Value > 0 && amountCell.Value < 500 &&
                !NumberUtils.IndexedLocationIsDecimal(amountCell.Value, amountCell.IndexedLocation))
            {
                if (rowsOrColumns.Take(rowsOrColumns.Count - 1).All(row => row.Cells.Count >= 3))
                {
                    // This returns the row or column's own Index, not its position in the list.
                    return rowsOrColumns.Last().Index;
                }
            }
        }

        return -1;
    }

    private RectangleF ExpandTable(
        RectangleF original,
        float maxRight,
        float maxBottom,
        float minTop,
        List<RectangleF> rectanglesWithText,
        bool reverse = false
    )
    {
        var resultingTable = new RectangleF(original.X, original.Y, original.Width, original.Height);

        // Order matters because each step measures overlap against the rectangle produced so far.
        // Down-first searches the seed's column span and then the whole grown height when going
        // right. Right-first searches only the seed's line height when going right.
        if (reverse)
        {
            resultingTable = ExpandTableDown(resultingTable, rectanglesWithText, maxBottom);
            resultingTable = ExpandTableRight(resultingTable, rectanglesWithText, maxRight);
            resultingTable = ExpandTableUp(resultingTable, rectanglesWithText, minTop);
        }
        else
        {
            resultingTable = ExpandTableRight(resultingTable, rectanglesWithText, maxRight);
            resultingTable = ExpandTableDown(resultingTable, rectanglesWithText, maxBottom);
            resultingTable = ExpandTableUp(resultingTable, rectanglesWithText, minTop);
        }

        return resultingTable;
    }

    private RectangleF ExpandTableRight(RectangleF rect, List<RectangleF> rectanglesWithText, float maxRight)
    {
        // The nearest text to the right whose vertical span overlaps the rectangle sets the right
        // edge, and maxRight is the limit when there is none. Example: Left 100, text starting at
        // 300 on the same line and maxRight 500 give Width 200.
        var rightEdge = rectanglesWithText
            .Where(textRect =>
                NumberUtils.CoordsOverlap(textRect.Top, textRect.Bottom, rect.Top, rect.Bottom, 0.001) &&
                textRect.Left > rect.Right)
            .Select(textRect => textRect.Left)
            .Concat(new float[] { maxRight })
            .Min();

        rect.Width = rightEdge - rect.Left;

        return rect;
    }

    private RectangleF ExpandTableDown(RectangleF rect, List<RectangleF> rectanglesWithText, float maxBottom)
    {
        // The nearest text below that overlaps horizontally stops the bottom at that text's top
        // edge, otherwise at maxBottom.
        var bottomEdge = rectanglesWithText
            .Where(textRect => textRect.Top > rect.Bottom &&
                               NumberUtils.CoordsOverlap(textRect.Left, textRect.Right, rect.Left, rect.Right))
            .Select(textRect => textRect.Top)
            .Concat(new float[] { maxBottom })
            .Min();

        rect.Height = bottomEdge - rect.Top;

        return rect;
    }

    private RectangleF ExpandTableUp(RectangleF rect, List<RectangleF> rectanglesWithText, float minTop)
    {
        // Among text above that overlaps horizontally, the lowest bottom edge becomes the new top,
        // otherwise minTop. The height is increased by the same amount, so the bottom stays fixed.
        var topEdge = rectanglesWithText
            .Where(textRect => textRect.Top < rect.Top &&
                               NumberUtils.CoordsOverlap(textRect.Left, textRect.Right, rect.Left, rect.Right))
            .Select(textRect => textRect.Bottom)
            .Concat(new float[] { minTop })
            .Max();

        rect.Height += rect.Top - topEdge;
        rect.Y = topEdge;

        return rect;
    }

    private bool IsYearInHeader(IndexForPage<decimal> amountIndexByPage, IndexForPage<string> stringIndexByPage,
        AmountCell c)
    {
        var isYearInHeader = false;

        // Amounts without Data are never header years. The floor of Value/10 is also tested, so a
        // year followed by one more digit still matches.
        if (c.Data != null)
        {
            // At least two amounts on the page whose vertical spans overlap this one, with
            // tolerance 0.10, must be years. The count can include this amount itself.
            if ((DateUtils.WithinValidYearRange(c.Data.Value) ||
                 DateUtils.WithinValidYearRange(Math.Floor(c.Data.Value / 10))) &&
                Enumerable.Range(0, amountIndexByPage.Count)
                    .Where(i =>
                        NumberUtils.CoordsOverlap(c.IndexedLocation.Top, c.IndexedLocation.Bottom,
                            amountIndexByPage.IndexedLocations[i].Top, amountIndexByPage.IndexedLocations[i].Bottom,
                            0.10f)).Count(i => DateUtils.WithinValidYearRange(amountIndexByPage.Values[i])) >= 2)
            {
                isYearInHeader = true;
            }
        }

        if (isYearInHeader)
        {
            // A year candidate is kept only if the string index shows the same text at that
            // location.
            isYearInHeader = IsConsistentWithStringEquivalent(stringIndexByPage, c.IndexedLocation);
        }

        return isYearInHeader;
    }

    private bool IsConsistentWithStringEquivalent(IndexForPage<string> stringIndexByPage,
        IndexedLocation targetAmountLocation)
    {
        // Only the first string location that overlaps with tolerance 0.99 is compared. A missing
        // match, or text that neither equals nor contains the amount's text, gives false.
        var overlapping = stringIndexByPage.IndexedLocations.FirstOrDefault(location =>
            location.OverlapsIndexedLocation(targetAmountLocation, 0.99));
        return overlapping != null && (overlapping.Text == targetAmountLocation.Text ||
                                       overlapping.Text.Contains(targetAmountLocation.Text));
    }

    public bool EnrichTableWithHeadersAndLabels(Table table, IndexForPage<string> stringIndexForPage,
        bool isAzureDITable = false)
    {
        // Both results are stored before they are combined, so labels are always enriched even
        // when the headers fail validation.
        var headersAreValid = EnrichTableWithHeaders(table, stringIndexForPage, isAzureDITable);
        var labelsAreValid = EnrichTableWithLabels(table, stringIndexForPage, isAzureDITable);

        return headersAreValid && labelsAreValid;
    }

    public bool EnrichTableWithHeaders(Table table, IndexForPage<string> stringIndexForPage,
        bool isAzureDITable = false)
    {
        foreach (var column in table.Columns)
        {
            // Azure DI tables keep labels they already have. For other tables, AddHeaderForColumn
            // itself keeps any non-null label, including an empty one.
            if (isAzureDITable && !string.IsNullOrEmpty(column.Label))
            {
                continue;
            }

            AddHeaderForColumn(column, stringIndexForPage);
        }

        TryExtendFoundHeaders(table, stringIndexForPage);

        // If there are more than one row and none of the columns contain an integer, maybe it has one anyways
        if (table.Rows.Count > 1)
        {
            // This can overwrite headers found above and remove the top row, and it runs after
            // TryExtendFoundHeaders.
            TryFirstRowAsHeaderYears(table);
        }

        return HeadersAreValid(table.Columns);
    }

    private void TryExtendFoundHeaders(Table table, IndexForPage<string> stringIndexForPage)
    {
        var stringIndexList = stringIndexForPage.ToIndexValues();

        // This runs only when some columns have labels and some do not. The band of the first
        // labelled column's LabelRectangle is used to search above each unlabelled column's
        // horizontal span.
        if (table.Columns.Any(c => !string.IsNullOrEmpty(c.Label)) && table.Columns.Any(c => c.Label is null or ""))
        {
            var nonNullColumn = table.Columns.First(c => !string.IsNullOrEmpty(c.Label));

            foreach (var column in table.Columns.Where(c => string.IsNullOrEmpty(c.Label)))
            {
                var leftCell = column.Cells.Min(c => c.Rectangle.Left);
                var rightCell = column.Cells.Max(c => c.Rectangle.Right);

                var searchRectangle = new RectangleF(leftCell, nonNullColumn.LabelRectangle.Top,
                    rightCell - leftCell, nonNullColumn.LabelRectangle.Height);

                var headersInNonNullHeader = stringIndexList.Where(iv => iv.Rectangle.IntersectsWith(searchRectangle))
                    .OrderBy(iv => iv.Rectangle.Left)
                    .ToList();

                if (headersInNonNullHeader.Any())
                {
                    column.LabelRectangle = headersInNonNullHeader.Select(iv => iv.Rectangle)
                        .Aggregate(RectangleF.Union);

                    // The words are joined with no separator, unlike AddHeaderForColumn, which
                    // joins with spaces.
                    column.Label = string.Join("", headersInNonNullHeader.Select(iv => iv.Value));
                }
            }
        }
    }

    private void TryFirstRowAsHeaderYears(Table table)
    {
        List<(int, AmountCell)> headers = new List<(int, AmountCell)>();

        foreach (var column in table.Columns)
        {
            var cells = column.Cells.OrderBy(c => c.Row);

            // The top cell of every column by row is tested. A column whose top cell is not an
            // amount, or not a year, records (0, null).
            if (cells.First() is AmountCell topCell)
            {
                if (DateUtils.WithinValidYearRange(topCell.Value))
                {
                    headers.Add(((int)topCell.Value, topCell));
                }
                else if (DateUtils.WithinValidYearRange(topCell.Value / 10))
                {
                    // Special case when OCR hasn't recognized the space between two numbers in a date.
                    // E.g "2021" is recognized as "20 21".
                    // Assumes the second number is correct.
                    headers.Add(((int)topCell.Value / 10, topCell));
                }
                else
                {
                    headers.Add((0, null));
                }
            }
            else
            {
                headers.Add((0, null));
            }
        }

        // If all found headers are valid years and at least one header is found
        if (headers.All(header => header.Item1 != 0 || header.Item2 != null) && headers.GroupBy(header => header.Item2.Row).Count() == 1)
        {
            // Assume that different headers are located in different columns
            for (int i = 0; i < headers.Count; i++)
            {
                // headers was filled in the same order as table.Columns, so index i pairs each
                // year with its own column.
                table.Columns[i].Label = headers[i].Item1.ToString();
                table.Columns[i].LabelRectangle = headers[i].Item2.Rectangle;
            }

            // Then remove entire row, i.e all the years, as triggers different methods before this point
            table.RemoveRow(headers.First().Item2.Row);
        }
    }

    public bool EnrichTableWithLabels(Table table, IndexForPage<string> stringIndexForPage,
        bool isAzureDITable = false)
    {
        foreach (var row in table.Rows)
        {
            if (isAzureDITable && !string.IsNullOrEmpty(row.Label))
            {
                continue;
            }

            AddLabelForRow(row, stringIndexForPage);
        }

        return LabelsAreValid(table.Rows);
    }

    private void AddHeaderForColumn(RowOrColumn column, IndexForPage<string> stringIndexForPage)
    {
        // Any existing label, even an empty one, stops the search.
        if (column.Label != null)
        {
            return;
        }

        var stringIndexList = stringIndexForPage.ToIndexValues();

        var firstValueCVal = column.Cells[0].Rectangle.Top;
        var firstValueHeight = column.Cells[0].Rectangle.Height;
        var currentHeight = firstValueHeight;
        var headersToSkip = new List<IndexValue<string>>();
        var topLeftHeaderCell = new List<IndexValue<string>>();

        // The search window keeps its bottom at the first cell's top and grows upward one cell
        // height per pass. Example: top 300 and height 10 try windows from 290 up to 60, stopping
        // at height 250 because 300 - 250*1.2 is not above 0.
        while (topLeftHeaderCell.Count == 0 && currentHeight > 0 && firstValueCVal - currentHeight * 1.2f > 0)
        {
            topLeftHeaderCell =
                CheckLocationForHeader(column, stringIndexList, firstValueCVal - currentHeight, firstValueCVal,
                    headersToSkip);

            currentHeight += firstValueHeight;

            // Words that fail the header test go into the skip list, so wider windows look past
            // them to the text above.
            if (!WordsContainValidHeader(topLeftHeaderCell.Select(iv => iv.Value)))
            {
                headersToSkip.AddRange(topLeftHeaderCell);
                topLeftHeaderCell.Clear();
            }
        }

        if (topLeftHeaderCell.Count == 0)
        {
            return;
        }

        // Might have become several overlapping indices, therefor searches after the
        // entire line for continuation. First expands to left and then down.

        // To left first
        ExtendLineLeft(stringIndexForPage, topLeftHeaderCell);

        var headerHeight = topLeftHeaderCell[0].Rectangle.Height;
        firstValueCVal = topLeftHeaderCell[0].Rectangle.Top;
        currentHeight = headerHeight * 1.2f;

        // After the first header line is found, further lines are collected upward. The first
        // window is 1.2 header heights tall; later windows use the tallest word of the line just
        // found, and the search stops at the first empty window or at the page top. Words already
        // collected are passed as the skip list so they are not added twice.
        while (firstValueCVal - currentHeight > 0)
        {
            var headerOnLine = CheckLocationForHeader(column, stringIndexList, firstValueCVal - currentHeight,
                firstValueCVal, topLeftHeaderCell);

            if (!headerOnLine.Any())
            {
                break;
            }

            topLeftHeaderCell.AddRange(headerOnLine);
            currentHeight = headerOnLine.Max(iv => iv.Rectangle.Height);
            firstValueCVal = headerOnLine.Min(iv => iv.Rectangle.Top);
        }

        column.LabelRectangle = topLeftHeaderCell.Select(iv => iv.ToRectangleF()).Union();

        column.Label ??= "";

        // Words are ordered into lines top to bottom, each line left to right, before being joined
        // with spaces.
        var headerInReadOrder = GroupByLine(topLeftHeaderCell).SelectMany(line =>
            line.OrderBy(word => word.Rectangle.Left));

        // No reason to optimize the set for this. When a header has been found it will be very few words. 
        // Fewer that would be worth making an alternative implementation for.
        column.Label = string.Join(" ", headerInReadOrder.Select(iv => iv.Value));
    }

    private void ExtendLineLeft(IndexForPage<string> stringIndexForPage, List<IndexValue<string>> line)
    {
        var firstLocation = line.OrderBy(iv => iv.Rectangle.Left).First();

        // Candidates on the same line are visited from the right, and each word whose right edge
        // lies less than SENTENCE_X_ALLOWANCE left of the current leftmost word is prepended.
        // Because of that order, a chain of closely spaced words is joined in one pass.
        foreach (var leftLocation in stringIndexForPage.GetIndexesOnLine(firstLocation.Rectangle)
                     .OrderByDescending(iv => iv.Rectangle.Right))
        {
            var spaceToCurrentFirst = firstLocation.Rectangle.Left - leftLocation.Rectangle.Right;
            if (spaceToCurrentFirst > 0 && spaceToCurrentFirst < SENTENCE_X_ALLOWANCE)
            {
                firstLocation = leftLocation;
                line.Insert(0, leftLocation);
            }
        }
    }

    /// <summary>
    /// The input must not be empty, because the first element is read directly; both callers pass
    /// at least one word.
    /// </summary>
    private List<List<IndexValue<string>>> GroupByLine(IEnumerable<IndexValue<string>> oivs)
    {
        var sortedByYAxis = oivs.OrderBy(iv => iv.Rectangle.Top).ToArray();

        var currentLine = new List<IndexValue<string>> { sortedByYAxis[0] };
        var res = new List<List<IndexValue<string>>> { currentLine };

        for (var i = 1; i < sortedByYAxis.Length; i++)
        {
            var iv = sortedByYAxis[i];
            // A word joins the current line if its vertical overlap with any word already on that
            // line exceeds 0.9. Otherwise it starts a new line, and the input was sorted by Top
            // beforehand.
            if (currentLine.Any(oiv2 => oiv2.Rectangle.YOverlapMoreThan(iv.Rectangle, 0.9)))
            {
                currentLine.Add(iv);
            }
            else
            {
                currentLine = new List<IndexValue<string>> { iv };
                res.Add(currentLine);
            }
        }

        return res;
    }

    public List<IndexValue<string>> CheckLocationForHeader(RowOrColumn column,
        IEnumerable<IndexValue<string>> oivs,
        float top, float bottom, List<IndexValue<string>> headersToSkip)
    {
        var headers = new List<IndexValue<string>>();
        var columnRect = column.GetRectangle();

        foreach (var oiv in oivs)
        {
            if (headersToSkip.Contains(oiv))
            {
                continue;
            }

            // A word qualifies if it overlaps the column horizontally with tolerance 0.1 and the
            // search window vertically with tolerance 0.7.
            var horisontalOverlap = NumberUtils.CoordsOverlap(columnRect.Left, columnRect.Right, oiv.Rectangle.Left,
                oiv.Rectangle.Right, 0.1f);
            var verticalOverlap = NumberUtils.CoordsOverlap(top, bottom, oiv.Rectangle.Top, oiv.Rectangle.Bottom, 0.7f);

            if (horisontalOverlap && verticalOverlap)
            {
                headers.Add(oiv);
            }
        }

        return headers;
    }

    private bool WordsContainValidHeader(IEnumerable<string> headers)
    {
        // char.IsSymbol matches characters such as '$' or '+', not punctuation such as '-' or '.',
        // and an empty word counts as all-symbol. No words, or only symbols and empty-cell
        // markers, means no header.
        return headers.Any() &&
               !headers.All(word => word.All(c => char.IsSymbol(c)) || EMPTY_CELL_INDICATORS.Contains(word));
    }

    private void AddLabelForRow(RowOrColumn row, IndexForPage<string> stringIndexForPage)
    {
        List<int> labelIndex = new List<int>();

        var rect = row.GetRectangle();
        for (var i = 0; i < stringIndexForPage.Count; i++)
        {
            // Label candidates are strings that overlap the row vertically, with tolerance 0.7,
            // and end before the row's first cell begins.
            var verticalOverlap = NumberUtils.CoordsOverlap(rect.Top, rect.Bottom,
                stringIndexForPage.IndexedLocations[i].Top,
                stringIndexForPage.IndexedLocations[i].Bottom, 0.7f);

            var leftOfRow = stringIndexForPage.IndexedLocations[i].Right < row.Cells[0].Rectangle.Left;

            if (verticalOverlap && leftOfRow)
            {
                labelIndex.Add(i);
            }
        }

        // If no candidate contains a letter, the row's label is left unchanged.
        if (!labelIndex.Any(i => stringIndexForPage.Values[i].Any(c => char.IsLetter(c))))
            return;

        var horisontalSortedIndex = labelIndex.OrderByDescending(i => stringIndexForPage.IndexedLocations[i].Right)
            .ToArray();

        // The closest cell (from the right) that contains a letter
        var firstLabelCellIndex = horisontalSortedIndex.First(i => stringIndexForPage.Values[i].Any(c => char.IsLetter(c)));

        // The cells enriching the label
        List<int> enrichmentCells = new List<int> { firstLabelCellIndex };

        var labelRowHeight = stringIndexForPage.IndexedLocations[firstLabelCellIndex].Height;

        var labelStartIndex = Array.IndexOf(horisontalSortedIndex, firstLabelCellIndex) + 1;

        var previous = firstLabelCellIndex;

        // Extends to the left as long as the next cell lies within two label heights of the previous one
        for (var i = labelStartIndex; i < horisontalSortedIndex.Length; i++)
        {
            var current = horisontalSortedIndex[i];

            // A word continues the label if its span overlaps the range from two label heights
            // left of the previous word to that word's right edge. Example: height 10 and previous
            // Left 200 accept a word ending at 185 but stop at one ending at 170.
            var maxSpaceBetweenCells = stringIndexForPage.IndexedLocations[previous].Left - labelRowHeight * 2;
            var cellContiuationExists =
                NumberUtils.CoordsOverlap(maxSpaceBetweenCells, stringIndexForPage.IndexedLocations[previous].Right,
                    stringIndexForPage.IndexedLocations[current].Left, stringIndexForPage.IndexedLocations[current].Right);

            if (cellContiuationExists)
            {
                enrichmentCells.Add(current);
                previous = current;
            }
            else
            {
                break;
            }

        }


        row.LabelRectangle = enrichmentCells.Select(i => stringIndexForPage.IndexedLocations[i].ToRectangleF())
            .Union();

        // Words are grouped into lines read top to bottom, each line left to right, so a label
        // wrapped onto two lines keeps its order.
        var indexValues = stringIndexForPage.ToIndexValues().ToList();
        row.Label = string.Join(
            " ",
            GroupByLine(enrichmentCells.Select(i => indexValues[i]))
                .SelectMany(line => line.OrderBy(word => word.Rectangle.Left))
                .Select(iv => iv.Value));
    }

    private bool HeadersAreValid(List<RowOrColumn> columns)
    {
        // Every pair of columns must have label rectangles that overlap vertically, meaning all
        // headers share one band. An empty list counts as valid.
        return columns.All(c1 =>
            columns.All(c2 =>
                NumberUtils.CoordsOverlap(c1.LabelRectangle.Top, c1.LabelRectangle.Bottom,
                    c2.LabelRectangle.Top, c2.LabelRectangle.Bottom)));
    }

    private bool LabelsAreValid(List<RowOrColumn> rows)
    {
        // Every pair of rows must have label rectangles that overlap horizontally, meaning all row
        // labels sit in one shared column band.
        return rows.All(r1 =>
            rows.All(r2 =>
                NumberUtils.CoordsOverlap(r1.LabelRectangle.Left, r1.LabelRectangle.Right, r2.LabelRectangle.Left,
                    r2.LabelRectangle.Right)));
    }
}
