/*
 * Builds tables from Azure Document Intelligence page tables by matching each recognised cell to
 * values from per-page string, amount and date indexes, then attaching column headers and row
 * labels. GetTables walks every page, ConvertTable classifies each cell as date, number or text,
 * and the Find methods pick the indexed values whose rectangles intersect the cell. GroupTables
 * then links tables on neighbouring pages that have similar headers. Groups stay null until
 * GroupTables runs and RecalculateTables clears them again, so callers must regroup after
 * recalculating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Extensions;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Utils;

namespace QualeZo.TableDetection
{
    public class AzureDocumentTables : IDocumentTables
    {
        /// <summary>
        /// Extra digit-group separators accepted besides '.' and ',', so forms such as 1'000 or
        /// 1_000 still count as numbers.
        /// </summary>
        private static readonly char[] UncommonEuropeanSeparators = new[] { '"', '\'', '`', '_', '’', '‘' };

        /// <summary>
        /// Matches an optional leading dash, an optional currency symbol, digits each optionally
        /// followed by one separator and ending in a digit, then an optional trailing dash; for
        /// example -$1,234.56 and 1.234,56 both match, while a cell of letters only does not.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex($"[{string.Join("", StringUtils.AllDashes)}]?\\p{{Sc}}?((?:[0-9][.,{string.Join("", UncommonEuropeanSeparators)}]?)*[0-9])[{string.Join("", StringUtils.AllDashes)}]?");

        /// <summary>
        /// The per-page index arrays are indexed directly by the Azure page number, so each must be
        /// long enough for the highest page number; the string array's length also serves as the
        /// document's page count.
        /// </summary>
        private readonly IndexForPage<string>[] documentStrings;
        private readonly IndexForPage<decimal>[] documentAmounts;
        private readonly IndexForPage<DateTime>[] documentDates;
        private readonly List<IAzureDIPage> pages;
        private readonly TableHeaderDetectionService headerDetectionService;

        /// <summary>
        /// A page with Azure tables gets a key here even when none of its tables converted to
        /// cells.
        /// </summary>
        public Dictionary<int, List<Table>> Tables { get; set; } = new ();

        /// <summary>
        /// Null until GroupTables runs; until then GetGroupFor treats each table as a group of its
        /// own.
        /// </summary>
        private List<List<Table>> groups;

        /// <summary>
        /// Amount index values already given to a cell; reset for each table, so one amount cannot
        /// fill two cells of the same table.
        /// </summary>
        private List<IndexValue<decimal>> usedValues;

        public AzureDocumentTables(
            IndexForPage<string>[] documentStrings,
            IndexForPage<decimal>[] documentAmounts,
            IndexForPage<DateTime>[] documentDates,
            List<IAzureDIPage> pages,
            TableHeaderDetectionService headerDetectionService)
        {
            this.documentStrings = documentStrings;
            this.documentAmounts = documentAmounts;
            this.documentDates = documentDates;
            this.pages = pages;
            this.headerDetectionService = headerDetectionService;
        }

        public void RecalculateTables()
        {
            this.Tables = this.GetTables();
            this.groups = null;
        }

        public List<Table> GetGroupFor(Table table)
        {
            if (this.groups is null)
            {
                return new List<Table> { table };
            }

            return this.groups.FirstOrDefault(group => group.Contains(table));
        }

        public List<List<Table>> GetGroupsOnPages(int[] pages)
        {
            var allTables = pages == null
                                ? this.Tables.Select(pageTables => pageTables.Value).ToList()
                                : this.Tables.Where(pageTables => pages.Contains(pageTables.Key))
                                    .Select(pageTables => pageTables.Value)
                                    .ToList();

            List<List<Table>> tablesByGroup = new List<List<Table>>();

            // Once any table of a group has been emitted, the rest of that group is skipped, so a
            // group spanning several pages appears once. With a page filter the emitted group
            // keeps only tables on the requested pages, and later members are still recognised
            // through those kept tables.
            List<Table> retreivedTables = new List<Table>();
            foreach (List<Table> page in allTables)
            {
                foreach (Table table in page)
                {
                    List<Table> tableGroup = this.GetGroupFor(table);
                    if (tableGroup.Any(t => retreivedTables.Contains(t)))
                    {
                        continue;
                    }

                    if (pages != null)
                    {
                        tableGroup = tableGroup.Where(t => pages.Contains(t.PageNumber)).ToList();
                    }

                    tablesByGroup.Add(tableGroup);
                    retreivedTables.AddRange(tableGroup);
                }
            }

            return tablesByGroup;
        }

        public float GetPercentageOfPagesWithTables()
        {
            var pageCount = this.documentStrings.Length;

            // Counts distinct page numbers among all tables, so pages with empty lists do not
            // count; tables on pages 1 and 3 of a 4-page document give 0.5.
            var pagesWithTables = this.Tables.SelectMany(pageTables => pageTables.Value).DistinctBy(table => table.PageNumber).Count();
            float per = pagesWithTables / (float) pageCount;

            return per;
        }

        public void GroupTables()
        {
            var allTables = this.Tables.SelectMany(pageTables => pageTables.Value).ToList();

            // BelongToSameGroup is the test GroupIntoLists uses to decide whether a table joins a
            // candidate group.
            this.groups = allTables.GroupIntoLists(this.BelongToSameGroup);
        }

        private Dictionary<int, List<Table>> GetTables()
        {
            var allTables = new Dictionary<int, List<Table>>();

            foreach (var page in this.pages)
            {
                foreach (var documentTable in page.TablesOnPage)
                {
                    if (!allTables.ContainsKey(documentTable.PageNumber))
                    {
                        allTables[documentTable.PageNumber] = new List<Table>();
                    }

                    var table = ConvertTable(documentTable);

                    // Tables without cells are dropped, but the page's list is kept.
                    if (table is not null && table.Cells.Count > 0)
                    {
                        allTables[documentTable.PageNumber].Add(table);
                    }
                }
            }

            return allTables;
        }

        private Table ConvertTable(IAzureTable documentTable)
        {
            var cells = new List<TableCell>();
            var headers = new Dictionary<IAzureCell, TableCell>();
            var labels = new Dictionary<IAzureCell, TableCell>();
            this.usedValues = new List<IndexValue<decimal>>();

            foreach (var cell in documentTable.Cells)
            {
                // A cell overlapping a date location is read as text and used only as a header or
                // label; it is never added to the body cells.
                if (this.documentDates[documentTable.PageNumber].IndexedLocations.Any(l => cell.Location.Any(c => c.RectanglesOverlap(l.ToRectangleF(), 0.9))))
                {
                    var tableCell = this.FindStringCells(cell, documentTable.PageNumber);

                    this.CheckForHeadersAndLabels(cell, tableCell, headers, labels);
                }
                else if(NumberRegex.Matches(cell.Content).Count > 0 || StringUtils.AllDashes.Contains(cell.Content.SafeTrim()))
                {
                    // Cells with a number pattern or made of a dash alone become amount cells; if
                    // no unused amount intersects, the cell is dropped.
                    var tableCell = this.FindAmountCells(cell, documentTable.PageNumber);
                    if (tableCell is not null && !this.CheckForHeadersAndLabels(cell, tableCell, headers, labels) && !cells.Contains(tableCell))
                    {
                        cells.Add(tableCell);
                    }
                }
                else
                {
                    // Any other cell becomes a string cell, kept even when no indexed string
                    // intersects it.
                    var tableCell = this.FindStringCells(cell, documentTable.PageNumber);

                    if (tableCell is not null && !this.CheckForHeadersAndLabels(cell, tableCell, headers, labels) && !cells.Contains(tableCell))
                    {
                        cells.Add(tableCell);
                    }
                }
            }

            var table = new Table(cells, documentTable.PageNumber);
            this.AddHeaders(table, headers);
            this.AddLabels(table, labels);

            return table;
        }

        /// <summary>
        /// Returns true for header cells so the caller keeps them out of the body; when both flags
        /// are set, the column header wins.
        /// </summary>
        public bool CheckForHeadersAndLabels(IAzureCell cell, TableCell tableCell, Dictionary<IAzureCell, TableCell> headers, Dictionary<IAzureCell, TableCell> labels)
        {
            if (cell.IsColumnHeader)
            {
                headers[cell] = tableCell;
                return true;
            }

            if (cell.IsRowHeader)
            {
                labels[cell] = tableCell;
                return true;
            }

            return false;
        }

        private AmountCell FindAmountCells(IAzureCell cell, int pageNumber)
        {
            // Only the Azure cell's first location rectangle is tested, and the first unused match
            // is claimed even when several intersect.
            var cellValues = this.documentAmounts[pageNumber].ToIndexValues()
                .Where(indexValue => indexValue.IndexedLocation.ToRectangleF().IntersectsWith(cell.Location.First()) && !this.usedValues.Contains(indexValue)).ToList();

            if (cellValues.Any())
            {
                this.usedValues.Add(cellValues.First());

                var tableCell = new AmountCell
                {
                    Column = cell.ColumnIndex,
                    Row = cell.RowIndex,
                    PageNumber = pageNumber,
                    Data = cellValues.First()
                };

                return tableCell;
            }

            return null;
        }

        private TableCell<string> FindStringCells(IAzureCell cell, int pageNumber)
        {
            // Unlike amounts, every intersecting string is attached and none is marked used, so
            // one string can appear in several cells.
            var cellValues = this.documentStrings[pageNumber].ToIndexValues()
                .Where(indexValue => indexValue.IndexedLocation.ToRectangleF().IntersectsWith(cell.Location.First())).ToList();

            var tableCell = new TableCell<string>
            {
                Column = cell.ColumnIndex,
                Row = cell.RowIndex,
                PageNumber = pageNumber
            };

            if (cellValues.Any())
            {
                tableCell.AddData(cellValues);
            }

            return tableCell;
        }

        private void AddHeaders(Table table, Dictionary<IAzureCell, TableCell> headers)
        {
            foreach (var header in headers)
            {
                // A header whose start column is missing is skipped entirely, even if its span
                // reaches existing columns.
                if (table.Columns.ElementAtOrDefault(header.Key.ColumnIndex) is null)
                {
                    continue;
                }

                // A spanning header labels each existing column it covers; start 1 with span 3
                // labels columns 1, 2 and 3 with the same text and rectangle.
                if (header.Key.ColumnSpan > 1)
                {
                    for (int i = 0; i < header.Key.ColumnSpan; i++)
                    {
                        if (table.Columns.ElementAtOrDefault(header.Key.ColumnIndex + i) is null)
                        {
                            continue;
                        }

                        // The label text is the raw Azure cell content, while the rectangle comes
                        // from the matched table cell.
                        table.Columns[header.Key.ColumnIndex + i].Label = header.Key.Content;
                        table.Columns[header.Key.ColumnIndex + i].LabelRectangle = header.Value.Rectangle;
                    }
                }
                else if (table.Columns.ElementAtOrDefault(header.Key.ColumnIndex) is not null)
                {
                    table.Columns[header.Key.ColumnIndex].Label = header.Key.Content;
                    table.Columns[header.Key.ColumnIndex].LabelRectangle = header.Value.Rectangle;
                }
            }
        }

        private void AddLabels(Table table, Dictionary<IAzureCell, TableCell> labels)
        {
            foreach (var header in labels)
            {
                // Unlike AddHeaders the start row is not checked, so a spanning label still
                // reaches later rows that exist.
                if (header.Key.RowSpan > 1)
                {
                    for (int i = 0; i < header.Key.RowSpan; i++)
                    {
                        if (table.Rows.ElementAtOrDefault(header.Key.RowIndex + i) is null)
                        {
                            continue;
                        }

                        table.Rows[header.Key.RowIndex + i].Label = header.Key.Content;
                        table.Rows[header.Key.RowIndex + i].LabelRectangle = header.Value.Rectangle;
                    }
                }
                else if (table.Rows.ElementAtOrDefault(header.Key.RowIndex) is not null)
                {
                    table.Rows[header.Key.RowIndex].Label = header.Key.Content;
                    table.Rows[header.Key.RowIndex].LabelRectangle = header.Value.Rectangle;
                }
            }
        }

        private bool BelongToSameGroup(Table table, IEnumerable<Table> tableGroup)
        {
            if (table == null || !tableGroup.Any())
            {
                return false;
            }

            // A table joins only if some group member lies within one page of it.
            if (!this.PagesWithinRange(table, tableGroup))
            {
                return false;
            }

            // Header similarity is judged against the group's first table, with all tables of the
            // document passed as context.
            return this.headerDetectionService.HeadersAreSimilar(table, tableGroup.First(), this.Tables.SelectMany(t => t.Value).ToList());
        }

        private bool PagesWithinRange(Table newTable, IEnumerable<Table> tables)
        {
            return tables.Any(t => Math.Abs(t.PageNumber - newTable.PageNumber) <= 1);
        }
    }
}
