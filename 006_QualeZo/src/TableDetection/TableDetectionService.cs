/*
 * Finds tables on each page of a document and returns them keyed by page index. For every page,
 * amounts are split into decimal and non-decimal candidates, and each split is passed through the
 * table analysis service. Text columns found to the left of each table are then attached to it,
 * and candidates that share vertical space are resolved to one table per band. Text columns whose
 * cells wrap onto several lines are extended with sentences built from the words below the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Services;
using QualeZo.Services.Columns;
using QualeZo.Utils;


namespace QualeZo.TableDetection
{
    public class TableDetectionService : ITableDetectionService
    {
        /// <summary>
        /// Amount subtracted from a table's left edge so the text-column search area stops just
        /// short of the first amount column.
        /// </summary>
        private const float SPACE_WIDTH_FACTOR = 0.35f;

        private readonly ITableAnalysisService tableAnalysisService;
        /// <summary>
        /// A text column is dropped when every one of its cells holds only one of these values,
        /// with the empty string included.
        /// </summary>
        private readonly string[] columnsToIgnore =
        {
            "+",
            "-",
            "€",
            ""
        };

        public TableDetectionService(ITableAnalysisService tableAnalysisService)
        {
            this.tableAnalysisService = tableAnalysisService;
        }

        // <pageNumber, tables found on this page>
        public Dictionary<int, List<Table>> FindTables(IndexForPage<decimal>[] documentAmounts, IndexForPage<string>[] documentStrings)
        {
            // Page indexes start at 1, so element 0 of either array is never examined.
            // documentStrings must be at least as long as documentAmounts. Pages yielding no table
            // get no dictionary entry.
            Dictionary<int, List<Table>> tablesPerPage = new();

            for (int i = 1; i < documentAmounts.Length; i++)
            {
                List<Table> tablesOnPage = FindTablesOnPage(documentAmounts[i], documentStrings[i]);
                if (tablesOnPage.Any())
                {
                    tablesPerPage.Add(i, tablesOnPage);
                }
            }

            return tablesPerPage;
        }
        private List<Table> FindTablesOnPage(IndexForPage<decimal>? amountsOnPage, IndexForPage<string>? stringsOnPage)
        {
            // A missing page index on either side yields an empty list instead of an error.
            if (amountsOnPage == null || stringsOnPage == null)
            {
                return new List<Table>();
            }

            // Each candidate is tagged with true when it was built from decimal amounts only, so
            // the two kinds can be weighed against each other later.
            List<(bool, Table)> decimalTables =
                tableAnalysisService
                    .FindTablesOnPage(
                        amountsOnPage,
                        stringsOnPage,
                        stringsOnPage.PageNumber,
                        OrientationAndOnlyDecimalsFilter
                    )
                    .Select(t => (true, t))
                    .ToList();

            List<(bool, Table)> nonDecimalTables = tableAnalysisService
                .FindTablesOnPage(
                    amountsOnPage,
                    stringsOnPage,
                    stringsOnPage.PageNumber,
                    OrientationAndOnlyNonDecimalsFilter
                )
                .Select(t => (false, t))
                .ToList();

            // Only decimal candidates go through the date check; non-decimal candidates are kept
            // as they are.
            decimalTables = ExcludeWrongTables(decimalTables);

            IEnumerable<(bool, Table)> tables = decimalTables.Concat(nonDecimalTables);

            if (!tables.Any())
            {
                return new List<Table>();
            }

            // The tables are changed in place. This works because the concatenation is over lists,
            // so later enumerations see the same Table objects with their new text columns.
            FindMoreColumns(tables.Select(tuple => tuple.Item2), stringsOnPage);

            // Largest data area comes first, and ties go to the table reaching further right, so
            // that larger tables come before smaller ones in the ordered sequence handed to
            // GroupIntoLists, which forms lists using the vertical-overlap test.
            List<List<(bool, Table)>> tableGroups = tables
                .OrderByDescending(tuple => tuple.Item2.GetDataBounds().Area())
                .ThenByDescending(tuple => tuple.Item2.GetDataBounds().Right)
                .GroupIntoLists(YOverlapAnyTableInGroup);

            // After the decimal or non-decimal choice within each group, the survivors are
            // flattened and regrouped by vertical overlap. Only the first table of each resulting
            // list is returned.
            List<Table> allTables = SelectWithinGroups(tableGroups)
                .SelectMany(currentGroup => currentGroup)
                .GroupIntoLists(YOverlapAnyTableInGroup)
                .Select(tuple => tuple.First().Item2)
                .ToList();

            return allTables;
        }

        private bool OrientationAndOnlyDecimalsFilter(IndexForPage<decimal> amountsOnPage, int i)
        {
            // A location counts as in orientation when the page has no off-orientation set or the
            // set does not contain it. Only in-orientation decimal amounts pass.
            bool inOrientation = amountsOnPage.NotInMainOrientation == null || !amountsOnPage.NotInMainOrientation.Contains(amountsOnPage.IndexedLocations[i]);
            return NumberUtils.IndexedLocationIsDecimal(amountsOnPage.Values[i], amountsOnPage.IndexedLocations[i]) && inOrientation;
        }

        private bool OrientationAndOnlyNonDecimalsFilter(IndexForPage<decimal> amountsOnPage, int i)
        {
            // This is the mirror of the decimal filter: it keeps in-orientation amounts that
            // NumberUtils does not judge to be decimal.
            bool inOrientation = amountsOnPage.NotInMainOrientation == null || !amountsOnPage.NotInMainOrientation.Contains(amountsOnPage.IndexedLocations[i]);
            return !NumberUtils.IndexedLocationIsDecimal(amountsOnPage.Values[i], amountsOnPage.IndexedLocations[i]) && inOrientation;
        }

        // table groups is grouped by Y coordinate only we want groups with largest amount of decimal cells and true booleans
        private List<List<(bool, Table)>> SelectWithinGroups(IEnumerable<IEnumerable<(bool, Table)>> tableGroups)
        {
            // Whole tables' cell counts are compared, so the kind with more cells wins the group.
            // A tie favours decimals: with 12 cells on each side, the decimal tables are kept and
            // the others are dropped.
            List<List<(bool, Table)>> result = new();
            foreach (IEnumerable<(bool, Table)> tableGroup in tableGroups)
            {
                int decimalCellsInGroupWithDecimals = tableGroup.Where(tuple => tuple.Item1).SelectMany(tuple => tuple.Item2.Cells).Count();
                int decimalCellsInGroupWithNonDecimals = tableGroup.Where(tuple => !tuple.Item1).SelectMany(tuple => tuple.Item2.Cells).Count();
                bool selectDecimals = decimalCellsInGroupWithDecimals >= decimalCellsInGroupWithNonDecimals;
                result.Add(tableGroup.Where(tuple => tuple.Item1 == selectDecimals).ToList());
            }

            return result;
        }

        private void FindMoreColumns(IEnumerable<Table> amountTables, IndexForPage<string> stringsOnPage)
        {
            foreach (Table table in amountTables)
            {
                // The search area lies to the left of the table over its data band.
                RectangleF tableBoundsWithoutAmounts = GetColumnDetectionBounds(table);
                List<RowOrColumn> textColumns = ColumnDetectionService.FindColumns(stringsOnPage, tableBoundsWithoutAmounts);
                if (textColumns == null || !textColumns.Any())
                {
                    continue;
                }

                // Row dividers come from the amount cells. One cell per visual line is kept, and
                // the text columns are sliced at those tops so their rows line up with the
                // amounts.
                List<TableCell> cellsOnUniqueLines = GetCellsOnUniqueLines(table.Columns);
                List<double> rowDividers = FindRowDividers(cellsOnUniqueLines);

                foreach (RowOrColumn column in textColumns)
                {
                    column.DivideColumnCellsIntoRows<string>(rowDividers);
                }

                textColumns = FilterColumns(textColumns);

                // The order is reversed before prepending, presumably so the columns end up in
                // their left-to-right page order in front of the amount columns.
                textColumns.Reverse();

                ExpandMultilinedColumns(stringsOnPage, tableBoundsWithoutAmounts.Bottom, textColumns);

                table.PrependOrMergeNewColumns(textColumns);
            }
        }

        private bool YOverlapAnyTableInGroup((bool, Table) currentTable, IEnumerable<(bool, Table)> tableGroup)
        {
            // A null table or an empty group never counts as overlapping.
            if (currentTable.Item2 == null || !tableGroup.Any())
            {
                return false;
            }

            RectangleF tableBounds = currentTable.Item2.GetDataBounds();
            // A table joins the group if its data bounds overlap any member vertically beyond the
            // 0.01 threshold of YOverlapMoreThan.
            return tableGroup.Any(tuple => tuple.Item2.GetDataBounds().YOverlapMoreThan(tableBounds, 0.01));
        }

        private RectangleF GetColumnDetectionBounds(Table table)
        {
            RectangleF tableBounds = table.GetDataBounds();
            // For example, data bounds at X=300, Y=100, Height=50 give (0, 100, 299.65, 50): a
            // strip from the page's left edge up to just before the table.
            return new RectangleF(0, tableBounds.Y, tableBounds.X - SPACE_WIDTH_FACTOR, tableBounds.Height);
        }

        private List<RowOrColumn> FilterColumns(IEnumerable<RowOrColumn> columns)
        {
            // Only the first value of each cell is checked. Cells are cast to TableCell<string>,
            // so this expects text columns.
            return columns.Where(column => !column.Cells.All(cell => columnsToIgnore.Contains(((TableCell<string>)cell).GetData().First().Value))).ToList();
        }

        private List<TableCell> GetCellsOnUniqueLines(List<RowOrColumn> columns)
        {
            List<TableCell> uniqueCells = new();
            foreach (RowOrColumn column in columns)
            {
                foreach (TableCell cell in column.Cells)
                {
                    // A cell is kept only if no already kept cell overlaps it vertically under
                    // NumberUtils.CoordsOverlap with factor 0.8. Earlier columns take precedence,
                    // so the first cell seen on each line is kept.
                    bool sameAsExistingCell = uniqueCells.Any(uniqueCell => NumberUtils.CoordsOverlap(
                        uniqueCell.Rectangle.Top, uniqueCell.Rectangle.Bottom,
                        cell.Rectangle.Top, cell.Rectangle.Bottom,
                        0.8f));
                    if (!sameAsExistingCell)
                    {
                        uniqueCells.Add(cell);
                    }
                }
            }

            return uniqueCells;
        }

        private List<(bool, Table)> ExcludeWrongTables(IEnumerable<(bool, Table)> tables)
        {
            if (!tables.Any())
            {
                return new List<(bool, Table)>();
            }

            // A table is removed only when it has exactly one column and that first amount column
            // looks like dates. Multi-column tables always survive.
            return tables.Where(tuple =>
                    tuple.Item2.Columns.Count != 1 || !LooksLikeDatesColumn(tuple.Item2.GetAmountColumnCells().First()))
                .ToList();
        }

        private bool LooksLikeDatesColumn(List<AmountCell> column)
        {
            // The pattern matches a one- or two-digit day, a dot or slash, then a two-digit month
            // with no digit on either side, as in "12.05" or "3/11". More than 70% matches are
            // needed: 8 dates out of 10 cells (0.8) excludes the table, 7 out of 10 does not. An
            // empty column is never treated as dates.
            int datesCount = column.Count(cell => Regex.IsMatch(cell.IndexedLocation.Text, @"(?<!\d)[0-3]?[0-9][\./][0-1][0-9](?!\d)"));
            return column.Count != 0 && (float)datesCount / (float)column.Count > 0.7f;
        }

        private void ExpandMultilinedColumns(IndexForPage<string> stringsOnPage, float currentTableBottom, IEnumerable<RowOrColumn> columns)
        {
            List<RowOrColumn> multilinedColumns = columns.Where(column => IsMultilinedColumn(column)).ToList();
            // Only words whose top is greater than the table's bottom are taken. They are ordered
            // by Left, then Top, so sentence building meets words from left to right.
            List<IndexValue<string>> words =
                stringsOnPage.ToIndexValues(
                    Enumerable.Range(0, stringsOnPage.IndexedLocations.Count)
                        .Where(i => stringsOnPage.IndexedLocations[i].Top > currentTableBottom)
                        .OrderBy(i => stringsOnPage.IndexedLocations[i].Left)
                        .ThenBy(i => stringsOnPage.IndexedLocations[i].Top)
                );

            List<List<IndexValue<string>>> stringSentencesBelowCurrentTable = MakeSentencesFromWords(words)
                .OrderBy(sentence => sentence.Select(iv => iv.ToRectangleF()).Union().Top).ToList();

            // The list is shared across all columns, so each sentence can extend at most one
            // column, whichever is handled first.
            List<List<IndexValue<string>>> alreadyAddedSentences = new List<List<IndexValue<string>>>();
            foreach (RowOrColumn column in multilinedColumns)
            {
                ExpandColumn(column, stringSentencesBelowCurrentTable, alreadyAddedSentences);
            }
        }

        private void ExpandColumn(RowOrColumn column, List<List<IndexValue<string>>> stringSentencesBelowCurrentTable, List<List<IndexValue<string>>> alreadyAddedSentences)
        {
            // The cell with the largest Top, which is the lowest one on the page, is the one that
            // gets extended.
            TableCell<string> lastCell = column.Cells.OrderByDescending(cell => cell.Rectangle.Top).First() as TableCell<string>;
            foreach (List<IndexValue<string>> sentence in stringSentencesBelowCurrentTable)
            {
                float height = lastCell.GetData().First().Rectangle.Height;
                RectangleF sentenceRect = sentence.Select(iv => iv.ToRectangleF()).Union();
                // Shifting the sentence up by one word height makes it intersect the last cell
                // only when it lies within about one line below that cell.
                RectangleF sentenceRectWithHeightMargin = new RectangleF(sentenceRect.Left, sentenceRect.Top - height, sentenceRect.Width, sentenceRect.Height);
                float columnLeft = column.GetRectangle().Left;
                float columnRight = column.GetRectangle().Right;
                // Horizontally, the sentence must stay within two word heights of the column's
                // left and right edges. With height 10, that allows 20 units of slack on each
                // side.
                if (lastCell.Rectangle.IntersectsWith(sentenceRectWithHeightMargin)
                    && !alreadyAddedSentences.Contains(sentence)
                    && sentenceRectWithHeightMargin.Left >= columnLeft - height * 2
                    && sentenceRectWithHeightMargin.Right <= columnRight + height * 2)
                {
                    lastCell.AddData(sentence);
                    alreadyAddedSentences.Add(sentence);
                }
            }
        }

        private bool IsMultilinedColumn(RowOrColumn column)
        {
            // A column counts as multilined as soon as any cell's words, taken top to bottom, step
            // down by more than half the upper word's height. For example, with height 10, a gap
            // of 12 between tops is more than 5, so the result is true.
            foreach (TableCell<string> cell in column.GetCells<TableCell<string>>())
            {
                List<IndexValue<string>> cellData = cell.GetData().OrderBy(cellData => cellData.Rectangle.Top).ToList();
                if (cellData.Count < 2)
                {
                    continue;
                }

                for (int i = 0; i < cellData.Count - 1; i++)
                {
                    IndexValue<string> currentWord = cellData[i];
                    float wordsDeltaTop = cellData[i + 1].Rectangle.Top - currentWord.Rectangle.Top;
                    if (wordsDeltaTop > currentWord.Rectangle.Height / 2)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private List<double> FindRowDividers(List<TableCell> cells)
        {
            // Every unique-line cell's top becomes a divider, in ascending order.
            return cells.Select(cell => (double)cell.Rectangle.Top).OrderBy(top => top).ToList();
        }

        private List<List<IndexValue<string>>> MakeSentencesFromWords(List<IndexValue<string>> words)
        {
            List<List<IndexValue<string>>> result = new List<List<IndexValue<string>>>();
            // ca sa nu arunce exceptie si sa nu cada tot
            if (words == null || words.Count == 0)
            {
                return result;
            }

            foreach (IndexValue<string> word in words)
            {
                bool hasBeenAddedToASentence = false;
                // This is the average character width, with the text length floored at 1 to avoid
                // dividing by zero. The rectangle is widened by six characters on each side: a
                // word 40 wide with 4 characters gives 10 per character, so the margin rectangle
                // starts 60 units further left and is 160 wide.
                float charLengthWithMargins = word.Rectangle.Width / Math.Max(word.IndexedLocation.Text.Length, 1);
                RectangleF wordRectWithMargin = new(
                    word.Rectangle.Left - charLengthWithMargins * 6,
                    word.Rectangle.Top,
                    word.Rectangle.Width + charLengthWithMargins * 12,
                    word.Rectangle.Height);
                RectangleF wordRect = word.Rectangle;
                float wordMidPointY = word.Rectangle.MiddleY();
                // The word goes into the first sentence that accepts it. If none accepts it, the
                // word starts a new sentence.
                foreach (List<IndexValue<string>> sentence in result)
                {
                    WordCanBeAddedToSentenceState wordTypeState =
                        CheckWordCanBeAddedToSentence(wordRect, wordRectWithMargin, wordMidPointY, sentence);
                    if (WordCanBeAddedToSentenceState.PREPEND == wordTypeState)
                    {
                        sentence.Insert(0, word);
                        hasBeenAddedToASentence = true;
                    }
                    else if (wordTypeState == WordCanBeAddedToSentenceState.APPEND)
                    {
                        sentence.Add(word);
                        hasBeenAddedToASentence = true;
                    }

                    if (hasBeenAddedToASentence)
                    {
                        break;
                    }
                }

                if (!hasBeenAddedToASentence)
                {
                    result.Add(new List<IndexValue<string>>() { word });
                }
            }

            return result;
        }

        private static WordCanBeAddedToSentenceState CheckWordCanBeAddedToSentence(RectangleF wordRect, RectangleF wordRectWithMargin, float wordMidPointY,
            List<IndexValue<string>> sentence)
        {
            IndexValue<string> first = sentence.First();
            IndexValue<string> last = sentence.Last();

            // The word must be vertically centred within a quarter of the first word's height of
            // that word, and its widened rectangle must touch it. It is then prepended when it
            // starts at or left of the first word, and appended otherwise.
            if (Math.Abs(wordMidPointY - first.Rectangle.MiddleY()) < first.Rectangle.Height * 0.25 &&
                wordRectWithMargin.IntersectsWith(first.Rectangle))
            {
                return wordRect.X <= first.Rectangle.X
                    ? WordCanBeAddedToSentenceState.PREPEND
                    : WordCanBeAddedToSentenceState.APPEND;
            }

            // A one-word sentence has no separate last word to test against, so the first-word
            // test is the only one.
            if (sentence.Count == 1)
            {
                return WordCanBeAddedToSentenceState.NO;
            }
            // Here the word is compared with the sentence's last word using the same centring and
            // contact rules, and a match always appends.
            if (Math.Abs(wordMidPointY - last.Rectangle.MiddleY()) < last.Rectangle.Height * 0.25 &&
                     wordRectWithMargin.IntersectsWith(last.Rectangle))
            {
                return WordCanBeAddedToSentenceState.APPEND;
            }

            return WordCanBeAddedToSentenceState.NO;
        }
    }
}
