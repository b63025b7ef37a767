/*
 * Rebuilds the document's detected tables so that they hold only numeric amount cells, keyed by
 * page, and groups tables on the same or adjacent pages whose headers look alike.
 * RecalculateTables reads the document's tables and turns each cell into an amount, taken from the
 * page's amount index or, failing that, parsed from the cell's text. It then copies row and column
 * labels, drops small tables and splits tables at rows of close years. GroupTables must run after
 * RecalculateTables for grouping to take effect; until then, and after every recalculation, each
 * table counts as its own group.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.TableDetection
{
    public class FilteredDocumentTables : IDocumentTables
    {
        /// <summary>
        /// A rebuilt table is kept only when it has more than this many cells, so at least five.
        /// </summary>
        private const int MIN_AMOUNTS_IN_TABLE = 4;

        public Dictionary<int, List<Table>> Tables { get; set; } = new Dictionary<int, List<Table>>();

        /// <summary>
        /// Strings that contain letters but mark an empty cell; they are not counted as text, so an
        /// amount overlapping them can still be taken.
        /// </summary>
        private readonly static string[] EMPTY_CELL_INDICATORS = { "n/a", "N/A", "na" };

        private readonly INoteDetector noteDetector;
        
        private readonly QualeZo.Models.Documents.IDocument document;
        /// <summary>
        /// Both index arrays are indexed by a table's PageNumber, so every table's page must lie
        /// inside them; documentStrings.Length also serves as the total page count.
        /// </summary>
        private readonly QualeZo.Indexes.IndexForPage<string>[] documentStrings;
        private readonly QualeZo.Indexes.IndexForPage<decimal>[] documentAmounts;
        private readonly TableHeaderDetectionService headerDetectionService;
        /// <summary>
        /// Lists of tables that belong together; null until GroupTables runs, and set back to null
        /// by RecalculateTables.
        /// </summary>
        private List<List<Table>> groups;

        /// <summary>
        /// Only stores the inputs; Tables stays empty until RecalculateTables is called.
        /// </summary>
        public FilteredDocumentTables(
            QualeZo.Models.Documents.IDocument document, 
            IndexForPage<string>[] documentStrings,
            IndexForPage<decimal>[] documentAmounts,
            TableHeaderDetectionService headerDetectionService)
        {
            this.document = document;
            this.documentStrings = documentStrings;
            this.documentAmounts = documentAmounts;
            this.headerDetectionService = headerDetectionService;
            this.noteDetector = new NoteDetector();
        }

        /// <summary>
        /// Replaces Tables from the document's current tables; existing groups are cleared until
        /// GroupTables runs again.
        /// </summary>
        public void RecalculateTables()
        {
            Tables = GetTables();
            groups = null;
        }

        public List<Table> GetGroupFor(Table table)
        {
            // Without grouping, each table is a group of one.
            if (groups == null)
            {
                return new List<Table> { table };
            }

            // Returns null when groups exist but none holds the table.
            return groups.FirstOrDefault(group => group.Contains(table));
        }

        /// <summary>
        /// A null pages array means all pages. Each group is emitted once, at the first of its
        /// tables met in dictionary order; later members are skipped because a table of their group
        /// is already in retreivedTables. With a page filter the group is cut down to tables on
        /// those pages, so a group spanning pages 3 and 4, asked for with pages {3}, yields only
        /// its page-3 tables.
        /// </summary>
        public List<List<Table>> GetGroupsOnPages(int[] pages)
        {
            List<List<Table>> tablesToFormat = null;
            if (pages == null)
            {
                tablesToFormat = Tables.Select(pageTables => pageTables.Value).ToList();
            }
            else
            {
                tablesToFormat = Tables.Where(pageTables => pages.Contains(pageTables.Key))
                       .Select(pageTables => pageTables.Value).ToList();
            }

            var allGroups = new List<List<Table>>();
            var retreivedTables = new List<Table>();
            foreach (var group in tablesToFormat)
            {
                foreach (var table in group)
                {
                    var tableGroup = GetGroupFor(table);
                    if (tableGroup.Any(t => retreivedTables.Contains(t)))
                    {
                        continue;
                    }

                    if (pages != null)
                    {
                        tableGroup = tableGroup.Where(t => pages.Contains(t.PageNumber)).ToList();
                    }

                    allGroups.Add(tableGroup);
                    retreivedTables.AddRange(tableGroup);
                }
            }

            return allGroups;
        }

        /// <summary>
        /// Counts distinct pages holding at least one table and divides by the page count; e.g.
        /// tables on 3 of 10 pages give 0.3.
        /// </summary>
        public float GetPercentageOfPagesWithTables()
        {
            var numberOfPagesWithTable = Tables.SelectMany(pageTables => pageTables.Value)
                .DistinctBy(table => table.PageNumber)
                .Count();

            float numberOfPagesTotal = documentStrings.Length;

            return numberOfPagesWithTable / numberOfPagesTotal;
        }

        public void GroupTables()
        {
            var tableList = Tables.SelectMany(pageTables => pageTables.Value)
                .ToList();

            // BelongToSameGroup decides, for a table and a candidate group, whether the table
            // joins that group.
            groups = tableList.GroupIntoLists(BelongToSameGroup);
        }

        /// <summary>
        /// Buckets the transformed tables by page number, keeping their order within each page.
        /// </summary>
        private Dictionary<int, List<Table>> GetTables()
        {
            var tableDictionary = new Dictionary<int, List<Table>>();
            var tables = TransformTables();

            foreach (var table in tables)
            {
                if (!tableDictionary.ContainsKey(table.PageNumber))
                {
                    tableDictionary[table.PageNumber] = new List<Table>();
                }

                tableDictionary[table.PageNumber].Add(table);
            }

            return tableDictionary;
        }

        private List<Table> TransformTables()
        {
            // The null-conditional chain yields null when the document, its tables or their values
            // are missing, which is handled like an empty list.
            var currentTables = document?.DocumentTables?.Tables?.Values?.SelectMany(t => t)?.ToList();

            List<Table> tables = new List<Table>();

            if (currentTables == null || currentTables.Count == 0)
            {
                return tables;
            }

            foreach (var table in currentTables)
            {
                // Collects locations of real text on the table's page: strings with a letter,
                // except empty-cell markers, numbers with footnotes and text outside the main
                // orientation. Amount index entries overlapping any of these rectangles are
                // ignored below.
                List<RectangleF> rectanglesWithText = new List<RectangleF>();
                for (int i = 0; i < documentStrings[table.PageNumber].Values.Count; i++)
                {
                    if (documentStrings[table.PageNumber].Values[i].Any(c => Char.IsLetter(c)) &&
                        !EMPTY_CELL_INDICATORS.Contains(documentStrings[table.PageNumber].Values[i]) &&
                        !noteDetector.IsNumberWithFootnote(documentStrings[table.PageNumber].Values[i]) &&
                        !documentStrings[table.PageNumber].NotInMainOrientation.Contains(documentStrings[table.PageNumber].IndexedLocations[i]))
                    {
                        rectanglesWithText.Add(documentStrings[table.PageNumber].IndexedLocations[i].ToRectangleF());
                    }
                }

                List<TableCell> cells = new List<TableCell>();

                foreach (var cell in table.Cells)
                {
                    // Cells that already hold amounts are reused as they are, once each.
                    if (cell is AmountCell existingAmountCell)
                    {
                        if (!cells.Contains(existingAmountCell))
                        {
                            cells.Add(existingAmountCell);
                        }
                        continue;
                    }

                    // Takes amounts from the page's amount index whose location overlaps the cell
                    // and whose rectangle overlaps no text rectangle.
                    var indexValuesInCell = documentAmounts[cell.PageNumber].ToIndexValues()
                       .Where(indexValue =>
                            indexValue.IndexedLocation.ToRectangleF().IntersectsWith(cell.Rectangle)
                            && !rectanglesWithText.Any(r => r.IntersectsWith(indexValue.Rectangle)))
                       .ToList();

                    if (indexValuesInCell.Any())
                    {
                        var amountCell = new AmountCell
                        {
                            Column = cell.Column,
                            Row = cell.Row,
                            PageNumber = cell.PageNumber,
                            Data = indexValuesInCell.First()
                        };

                        // Only the first matching amount is used, and it is dropped when its value
                        // falls within the valid year range, so year values from the index do not
                        // become amount cells.
                        if (!cells.Contains(amountCell)
                            && !amountCell.Value.WithinValidYearRange())
                        {
                            cells.Add(amountCell);
                        }
                    }
                    else
                    {
                        // Support for combining cells in which case the amount index location will be in the wrong cell
                        foreach (var content in (cell as TableCell<string>).GetData())
                        {
                            // Each string piece of the cell that parses as a decimal becomes its
                            // own amount cell; unlike the index path, no year check is applied
                            // here.
                            if (decimal.TryParse(content.Value, out decimal value))
                            {
                                var amountCell = new AmountCell
                                {
                                    Column = cell.Column,
                                    Row = cell.Row,
                                    PageNumber = cell.PageNumber,
                                    Data = new IndexValue<decimal>
                                    {
                                        IndexedLocation = content.IndexedLocation,
                                        Rectangle = content.Rectangle,
                                        Value = value
                                    }
                                };

                                if (!cells.Contains(amountCell))
                                {
                                    cells.Add(amountCell);
                                }
                            }
                        }
                    }
                }

                // The rebuilt table holds only amount cells; labels are carried over from the
                // original table.
                var newTable = SetHeadersAndLabels(table, cells);

                if (newTable.Cells.Count > MIN_AMOUNTS_IN_TABLE)
                {
                    tables.AddRange(SplitOnYearRows(newTable));
                }
            }

            return tables;
        }

        /// <summary>
        /// Each new row and column is matched to the original row or column containing its first
        /// cell, and takes that one's label and label rectangle; unmatched ones are left unchanged.
        /// </summary>
        private Table SetHeadersAndLabels(Table table, List<TableCell> cells)
        {
            var newTable = new Table(cells, table.PageNumber);

            for (int index = 0; index < newTable.Rows.Count; index++)
            {
                var oldRow = table.Rows.Find(r => r.Cells.Contains(newTable.Rows[index].Cells.First()));

                if (oldRow != null)
                {
                    newTable.Rows[index].Label = oldRow.Label;
                    newTable.Rows[index].LabelRectangle = oldRow.LabelRectangle;
                }
            }

            for (int index = 0; index < newTable.Columns.Count; index++)
            {
                var oldColumn = table.Columns.Find(r => r.Cells.Contains(newTable.Columns[index].Cells.First()));

                if (oldColumn != null)
                {
                    newTable.Columns[index].Label = oldColumn.Label;
                    newTable.Columns[index].LabelRectangle = oldColumn.LabelRectangle;
                }
            }

            return newTable;
        }

        /// <summary>
        /// Starts a new table before each row of two or more cells whose values all fall in the
        /// valid year range and whose spread is at most the row's cell count. E.g. a row 2021, 2020
        /// (spread 1, two cells) starts a new table, while 2020, 1990 (spread 30) does not. Cells
        /// of all other rows go into the current container. If no split happened, the original
        /// table is returned unchanged.
        /// </summary>
        private List<Table> SplitOnYearRows(Table table)
        {
            var rows = table.Rows;
            var newContainers = new List<CellContainer>();
            var cellContainer = new CellContainer();
            var newTables = new List<Table>();

            for (int i = 0; i < rows.Count; i++)
            {
                if(rows[i].Cells.Count > 1)
                {
                    // The cast relies on every cell being an AmountCell, as TransformTables only
                    // adds AmountCell instances.
                    if (rows[i].Cells.All(c => (c as AmountCell).Value.WithinValidYearRange()))
                    {
                        decimal maxValue = rows[i].Cells.Max(cell => (cell as AmountCell).Value);
                        decimal minValue = rows[i].Cells.Min(cell => (cell as AmountCell).Value);

                        if (maxValue - minValue <= rows[i].Cells.Count)
                        {
                            newContainers.Add(cellContainer);
                            cellContainer = new CellContainer();
                            cellContainer.AddRange(rows[i].Cells);
                        }
                        else
                        {
                            cellContainer.AddRange(rows[i].Cells);
                        }
                    }
                    else
                    {
                        cellContainer.AddRange(rows[i].Cells);
                    }
                }
                else
                {
                    cellContainer.AddRange(rows[i].Cells);
                }
            }

            // The last open container is added after the loop.
            newContainers.Add(cellContainer);

            // More than one container means at least one split, so each container becomes its own
            // table on the same page.
            if (newContainers.Count > 1)
            {
                foreach (var container in newContainers)
                {
                    newTables.Add(new Table(container, table.PageNumber));
                }
                return newTables;
            }

            newTables.Add(table);
            return newTables;
        }

        /// <summary>
        /// A table joins a group when some member is on the same or an adjacent page and its
        /// headers are similar to the group's first table, judged against all current tables.
        /// </summary>
        private bool BelongToSameGroup(Table table, IEnumerable<Table> tableGroup)
        {
            if (table == null || !tableGroup.Any())
            {
                return false;
            }

            if (this.PagesWithinRange(table, tableGroup))
            {
                return headerDetectionService.HeadersAreSimilar(
                    table, tableGroup.First(), Tables.SelectMany(t => t.Value).ToList()
                );
            }

            return false;
        }

        private bool PagesWithinRange(Table newTable, IEnumerable<Table> tables)
        {
            // E.g. a table on page 5 is in range of any group with a table on page 4, 5 or 6.
            return tables.Any(t => Math.Abs(t.PageNumber - newTable.PageNumber) <= 1);
        }
    }
}
