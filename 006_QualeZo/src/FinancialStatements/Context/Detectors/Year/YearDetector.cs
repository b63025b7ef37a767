/*
 * Assigns a year to the amount cells of every detected table, then picks the document's current
 * and previous year from those assignments. FindAndSetYears stores the graph, settings and
 * per-page date and amount indexes in fields that every private method reads, so it must run first
 * and each call replaces that state. Each table is handled on its own: years are sought in column
 * labels and the band above the data first, and only when none turn up in the area to the left for
 * row-wise layouts. Results go into the AmountContext that contextGraph.CellsToContext holds for
 * each cell, where 0 means unassigned; outside forced writes a nonzero year is never replaced, so
 * the first step to reach a cell wins.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.Detectors;
using QualeZo.Models.Settings;
using QualeZo.Utils;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Index;
using System.Globalization;

namespace QualeZo.FinancialStatements.Context.Detectors.Year
{
    public class YearDetector : IYearDetector
    {
        /// <summary>
        /// Both arrays are indexed by table.PageNumber; the date index is searched first and the
        /// amount index only supplies bare year numbers when no date lies in the search area.
        /// </summary>
        protected IndexForPage<DateTime>[] dateIndexByPage;
        protected IndexForPage<decimal>[] amountIndexByPage;

        protected IContextGraph contextGraph;
        protected YearDetectionSettings yearDetectionSettings;

        public DetectedYears FindAndSetYears(IContextGraph graph, YearDetectionSettings yearDetectionSettings, IndexForPage<DateTime>[] dateIndexByPage, IndexForPage<decimal>[] amountIndexByPage, string documentName)
        {
            contextGraph = graph;
            this.dateIndexByPage = dateIndexByPage;
            this.amountIndexByPage = amountIndexByPage;
            this.yearDetectionSettings = yearDetectionSettings;

            var detectedYears = new DetectedYears();

            foreach (var table in contextGraph.TablesByPage.SelectMany(kvp => kvp.Value))
            {
                // An exception in one table is logged and the loop continues, so that table's
                // cells may keep year 0 or be only partly assigned, while later tables and the
                // document-level vote still run.
                try
                {
                    FindYearsForTable(table);
                }
                catch (Exception e)
                {
                    CoreGlobals.Logger.Error("YearDetector constructor", e);
                }
            }

            DetermineDocumentYears(detectedYears, documentName); 

            return detectedYears;
        }

        protected virtual void DetermineDocumentYears(DetectedYears detectedYears, string documentName)
        {
            // Only cells that received a year take part; groups are ranked by how many cells carry
            // each year, most frequent first.
            var orderedYearGroupings = contextGraph.GetAllNodes()
                .Where(c => c.Year != 0)
                .GroupBy(c => c.Year).OrderByDescending(c => c.Count()).ToList();

            if (!orderedYearGroupings.Any())
            {
                return;
            }

            var top2 = new List<IGrouping<int, AmountContext>>();

            // The candidate list grows by one group per pass and is never trimmed, so a less
            // frequent year can still complete a consecutive pair. Example: counts 2021:10,
            // 2019:8, 2020:5; after two groups 2021 and 2019 are not adjacent, after the third the
            // descending keys are 2021, 2020, 2019, so current is 2021 and previous 2020.
            foreach (var group in orderedYearGroupings)
            {
                top2.Add(group);

                if (top2.Count < 2)
                {
                    continue;
                }

                var top2Ordered = top2.OrderByDescending(g => g.Key).ToList();

                if (top2Ordered[0].Key == top2Ordered[1].Key + 1)
                {
                    detectedYears.CurrentYear = top2Ordered[0].Key;
                    detectedYears.PreviousYear = top2Ordered[1].Key;
                    return;
                }

                if (top2Ordered[1].Key == top2Ordered[0].Key + 1)
                {
                    detectedYears.CurrentYear = top2Ordered[1].Key;
                    detectedYears.PreviousYear = top2Ordered[0].Key;
                    return;
                }
            }

            // Reached when no two consecutive years exist among the groups: the most frequent year
            // becomes current and the second most frequent, if any, previous.
            detectedYears.CurrentYear = orderedYearGroupings[0].Key;

            if (orderedYearGroupings.Count > 1)
            {
                detectedYears.PreviousYear = orderedYearGroupings[1].Key;
            }
        }

        private void FindYearsForTable(Table table)
        {
            // first find the note column
            var noteColumn = contextGraph.NoteDetector.FindNotesColumn(table);

            // then find all years in the table headers
            if (!FindYearsInColumns(table, noteColumn))
            {
                // if no columns have years, then find the rows
                // for rows we only look left and left above the table
                FindYearsInRows(table, noteColumn);
            }
        }

        /// <summary>
        /// Returns true whenever any year was found for the columns, even if it could only be
        /// assigned to some cells, so FindYearsForTable then skips the row search.
        /// </summary>
        private bool FindYearsInColumns(Table table, RowOrColumn noteColumn = null)
        {
            var yearsFromExistingHeaders = FindYearsFromFoundHeaders(table);

            // A year found geometrically above the table is dropped when its column already got a
            // year from the label text, so label text takes precedence per column.
            var uniqueYears = FindYearsAboveTable(table)
                // names are already found
                .Where(yl => !yearsFromExistingHeaders.Any(yl2 => yl.RowOrColumn == yl2.RowOrColumn));

            var years = yearsFromExistingHeaders
                .Concat(uniqueYears)
                .OrderBy(yl => yl.RowOrColumn).ToList();

            if (!years.Any())
            {
                return false;
            }

            // One distinct year means the whole table, minus the note column, gets it; this goes
            // through the DateTime overload, so the month rule there can shift it one year back.
            if (years.GroupBy(yl => yl.YearDate.Year).Count() == 1)
            {
                DistributeYearToTable(table, years[0].YearDate, noteColumn);

                return true;
            }

            // Each column that has a year receives it first without overwriting; a column with
            // several different years gets the year of their mean date.
            foreach (var group in years.GroupBy(yl => yl.RowOrColumn))
            {
                AssignYearToCells(table.Columns.First(col => col.Index == group.First().RowOrColumn).Cells, group);
            }

            if (!ShouldDistributeColumns(table, years, noteColumn))
            {
                return true;
            }

            var fromColumn = noteColumn != null ? noteColumn.Index + 1 : 0; // columns before the note column have no year for rows

            // check if could divide years to columns without remainder
            var columnCount = table.Columns.Count(col => col.Label != null);

            if ((columnCount - fromColumn) % years.Count == 0)
            {
                DistributeColumns(table, years, noteColumn, fromColumn);
            }

            return true;
        }

        /// <summary>
        /// A label that parses as a written month date gives one location with that exact date;
        /// otherwise every number in the label within the valid year range adds a location dated 31
        /// December, so a label with two years yields two entries for the same column.
        /// </summary>
        private List<YearLocation> FindYearsFromFoundHeaders(Table table)
        {
            var existingYears = new List<YearLocation>();
            foreach (var col in table.Columns)
            {
                if (string.IsNullOrWhiteSpace(col.Label))
                {
                    continue;
                }

                if (DateIndex.TryParseWrittenMonthString(col.Label, out var date, CultureInfo.CurrentCulture, true))
                {
                    existingYears.Add(new YearLocation
                    {
                        RowOrColumn = col.Index,
                        YearDate = date
                    });

                    continue;
                }

                List<int> years = DateUtils.ParseYearInText(col.Label);

                foreach (int year in years)
                {
                    if (DateUtils.WithinValidYearRange(year))
                    {
                        existingYears.Add(new YearLocation
                        {
                            RowOrColumn = col.Index,
                            YearDate = new DateTime(year, 12, 31)
                        });
                    }
                }
            }

            return existingYears;
        }

        /// <summary>
        /// Used only when no column years exist; the located years are ordered top to bottom
        /// because FindYearsInRectangle sorts by Y in row mode.
        /// </summary>
        private void FindYearsInRows(Table table, RowOrColumn noteColumn = null)
        {
            List<YearLocation> years = FindYearLeftAndLeftAboveTable(table);

            if (!years.Any())
            {
                return;
            }

            if (years.GroupBy(yl => yl.YearDate.Year).Count() == 1)
            {
                DistributeYearToTable(table, years[0].YearDate, noteColumn);

                return;
            }

            DistributeRows(table, years, noteColumn);
        }

        private List<YearLocation> FindYearLeftAndLeftAboveTable(Table table)
        {
            // The band starts at the table's left edge and is as wide as the full bounds minus the
            // data width, the part left of the data; Inflate grows it by 20 on every side, so it
            // also reaches slightly above and below the table.
            var searchRectangle = new RectangleF(table.GetFullBounds().Left, table.GetFullBounds().Top,
                table.GetFullBounds().Width - table.GetDataBounds().Width, table.GetFullBounds().Height);
            searchRectangle.Inflate(new SizeF(20, 20));

            return FindYearsInRectangle(table, searchRectangle, true);
        }

        /// <summary>
        /// Counts for each year how many columns lie between it and the nearest other year column,
        /// leftwards stopping at the note column and rightwards at the table end, and accepts a
        /// regular pattern when all left gaps or all right gaps are equal. Example: note column 1,
        /// years at columns 3 and 5 of 6 give left gaps 1 and 1, so true.
        /// </summary>
        private bool ShouldDistributeColumns(Table table, List<YearLocation> years, RowOrColumn noteColumn)
        {
            // dont even bother if there are less than 2 years above the table, as we cant distribute the years anyway
            if (years.Count < 2)
            {
                return false;
            }

            var leftSpaces = new List<int>();
            var rightSpaces = new List<int>();
            var notePos = noteColumn == null ? -1 : noteColumn.Index;

            foreach (var yl in years)
            {
                int extraLeftSpaces = 0;
                int extraRightSpaces = 0;

                for (int i = yl.RowOrColumn - 1; i > notePos; i--)
                {
                    if (years.Any(yl2 => yl2 != yl && yl2.RowOrColumn == i))
                    {
                        break;
                    }

                    extraLeftSpaces++;
                }

                for (int i = yl.RowOrColumn + 1; i < table.Columns.Count; i++)
                {
                    if (years.Any(yl2 => yl2 != yl && yl2.RowOrColumn == i))
                    {
                        break;
                    }

                    extraRightSpaces++;
                }

                leftSpaces.Add(extraLeftSpaces);
                rightSpaces.Add(extraRightSpaces);
            }

            // Equal left gaps suffice even when right gaps differ, since the last year column
            // usually has fewer columns after it.
            if (leftSpaces.GroupBy(i => i).Count() == 1)
            {
                return true;
            }

            return rightSpaces.GroupBy(i => i).Count() == 1;
        }

        private void DistributeRows(Table table, List<YearLocation> years, RowOrColumn columnToSkip = null)
        {
            for (int i = 0; i < years.Count - 1; i++) // 2012-2013-2014
            {
                // Each pair of consecutive years is reduced to the year of their midpoint.
                // Example: 31 Dec 2012 and 31 Dec 2013 meet on 1 Jul 2013, so those rows get 2013.
                DateTime avgDate = new DateTime((years[i].YearDate.Ticks + years[i + 1].YearDate.Ticks) / 2); //2012andahalf

                foreach (var row in table.Rows.Select(row => row.Cells))
                {
                    // A row is matched by the top of its first cell lying between the top of the
                    // earlier year and the bottom of the next; rows matched by an earlier pair
                    // keep that year, because this overload never overwrites.
                    if (row[0].Rectangle.Top >= years[i].Location.Top && row[0].Rectangle.Top <= years[i + 1].Location.Bottom)
                    {
                        var cells = columnToSkip == null ? row : row.Where(cell => cell.Column != columnToSkip.Index);

                        AssignYearToCells(cells, avgDate.Year);
                    }
                }
            }

            // Rows from the last year's row index downward fall back to the last year, again only
            // where still unassigned.
            var last = years.Last();

            foreach (var row in table.Rows.Where(r => r.Index >= last.RowOrColumn))
            {
                var cells = columnToSkip == null ? row.Cells : row.Cells.Where(cell => cell.Column != columnToSkip.Index);

                AssignYearToCells(cells, last.YearDate.Year);
            }
        }

        private void DistributeColumns(Table table, List<YearLocation> years, RowOrColumn noteCol, int fromColumn)
        {
            var notAllColumns = false;

            for (int i = 0; i < years.Count - 1; i++)
            {
                // Any gap between two consecutive year columns switches to the proportional split
                // below.
                if (years[i].RowOrColumn + 1 != years[i + 1].RowOrColumn)
                {
                    notAllColumns = true;
                }
            }

            // Adjacent year columns are written with forceOverwrite, replacing years set earlier
            // from the same locations.
            if (!notAllColumns) // all years and columns are side by side
            {
                foreach (var yl in years)
                {
                    AssignYearToCells(
                        table.Columns.First(col => col.Index == yl.RowOrColumn).Cells, yl.YearDate, true);
                }
            }
            // ()) | [] | ()) | [] | ()) etc
            else // all tables years are not directly side by side next to the cells
            {
                // columns count divided with the actual years used
                int columnsPerYear = (table.Columns.Count - fromColumn) / years.Count;

                // Columns are split into equal blocks per year using the total column count.
                // Example: 6 columns, fromColumn 2, 2 years give 2 columns per year, so columns 2
                // and 3 map to index 0 and 4 and 5 to index 1.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (i < fromColumn)
                    {
                        continue;
                    }

                    foreach (var cell in table.Columns[i].Cells)
                    {
                        if (cell is AmountCell afc && contextGraph.CellsToContext[afc].Year == 0)
                        {
                            if (noteCol != null && noteCol.Cells[0].Column == cell.Column)
                            {
                                continue;
                            }

                            int yearIndex = (cell.Column - fromColumn) / columnsPerYear;

                            if (yearIndex < years.Count)
                            {
                                contextGraph.CellsToContext[afc].Year = years[yearIndex].YearDate.Year;

                                continue;
                            }

                            // Cells beyond the last block fall back to year locations on the
                            // cell's own page: a single one, else one overlapping the cell
                            // horizontally, else the one vertically nearest.
                            var yearLocationsOnPage = years.Where(year => year.PageNumber == afc.IndexedLocation.PageNumber)
                                .ToList();

                            if (yearLocationsOnPage.Count == 1)
                            {
                                contextGraph.CellsToContext[afc].Year = yearLocationsOnPage[0].YearDate.Year;

                                continue;
                            }

                            var overlapYear = yearLocationsOnPage.FirstOrDefault(year =>
                                year.Location.XOverlapMoreThan(afc.Rectangle, 0));

                            if (overlapYear != null)
                            {
                                contextGraph.CellsToContext[afc].Year = overlapYear.YearDate.Year;

                                continue;
                            }

                            var nearestYear = yearLocationsOnPage
                                .OrderBy(year => Math.Abs(afc.Rectangle.Y - year.Location.Y)).FirstOrDefault();

                            if (nearestYear != null)
                            {
                                contextGraph.CellsToContext[afc].Year = nearestYear.YearDate.Year;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through the DateTime overload, so the month rule applies and only unassigned amount
        /// cells change.
        /// </summary>
        private void DistributeYearToTable(Table table, DateTime year, RowOrColumn skipColumn = null)
        {
            if (skipColumn != null)
            {
                var cells = table.Columns.Without(skipColumn).SelectMany(col => col.Cells);

                AssignYearToCells(cells, year);
            }
            else
            {
                AssignYearToCells(table.Cells, year);
            }
        }

        /// <summary>
        /// Non-amount cells are ignored; without forceOverwrite a cell whose context already has a
        /// nonzero year keeps it.
        /// </summary>
        private void AssignYearToCells(IEnumerable<TableCell> cells, int year, bool forceOverwrite = false)
        {
            foreach (var cell in cells)
            {
                if (cell is AmountCell afc)
                {
                    if (forceOverwrite || contextGraph.CellsToContext[afc].Year == 0)
                    {
                        contextGraph.CellsToContext[afc].Year = year;
                    }
                }
            }
        }

        private void AssignYearToCells(IEnumerable<TableCell> cells, DateTime yearDate, bool forceOverwrite = false)
        {
            // A date in July or later counts as its own year, earlier as the year before. Example:
            // 30 Jun 2021 gives 2020, 31 Dec 2021 gives 2021.
            var year = yearDate.Month > 6 ? yearDate.Year : yearDate.Year - 1;

            AssignYearToCells(cells, year, forceOverwrite);
        }

        private void AssignYearToCells(IEnumerable<TableCell> cells, IEnumerable<YearLocation> yearLocations, bool forceOverwrite = false)
        {
            var yearGroups = yearLocations.GroupBy(yl => yl.YearDate.Year);

            if (yearGroups.Count() == 1)
            {
                AssignYearToCells(cells, yearGroups.First().Key, forceOverwrite);
            }
            else
            {
                // Several different years are replaced by the year of their mean date. Example: 31
                // Dec 2020 and 31 Dec 2021 average to 1 Jul 2021, giving 2021.
                var avgDate = new DateTime((long)yearLocations.Average(yl => yl.YearDate.Ticks));

                AssignYearToCells(cells, avgDate.Year, forceOverwrite);
            }
        }

        /// <summary>
        /// The band directly above the data is tried first; the widening search further up runs
        /// only when it finds nothing.
        /// </summary>
        private List<YearLocation> FindYearsAboveTable(Table table)
        {
            var yearLocations = FindYearsInHeaderArea(table);

            if (yearLocations.Count == 0)
            {
                yearLocations = FindYearsAboveHeaderArea(table);
            }

            return yearLocations;
        }

        /// <summary>
        /// Results are ordered left to right for columns or top to bottom for rows, and each
        /// location is mapped to the column or row it lines up with.
        /// </summary>
        private List<YearLocation> FindYearsInRectangle(Table table, RectangleF searchRectangle, bool inRows)
        {
            var dateIndexLocations = dateIndexByPage[table.PageNumber].ToIndexValues()
                .Where(iv => iv.Rectangle.IntersectsWith(searchRectangle))
                .OrderBy(iv => inRows ? iv.Rectangle.Y : iv.Rectangle.X)
                .Select(iv => new YearLocation
                {
                    PageNumber = table.PageNumber,
                    YearDate = iv.Value,
                    Location = iv.Rectangle,
                    RowOrColumn = inRows ? GetRowForRectangle(table, iv.Rectangle) : GetColumnForRectangle(table, iv.Rectangle)
                });

            if (dateIndexLocations.Any())
            {
                return dateIndexLocations.ToList();
            }

            // The amount fallback keeps numbers within the valid year range and casts them to int,
            // truncating any fraction, dated 31 December.
            return amountIndexByPage[table.PageNumber].ToIndexValues()
                .Where(iv => DateUtils.WithinValidYearRange(iv.Value) && iv.Rectangle.IntersectsWith(searchRectangle))
                .OrderBy(iv => inRows ? iv.Rectangle.Y : iv.Rectangle.X)
                .Select(iv => new YearLocation
                {
                    PageNumber = table.PageNumber,
                    YearDate = new DateTime((int)iv.Value, 12, 31),
                    Location = iv.Rectangle,
                    RowOrColumn = inRows ? GetRowForRectangle(table, iv.Rectangle) : GetColumnForRectangle(table, iv.Rectangle)
                }).ToList();
        }

        private List<YearLocation> FindYearsInHeaderArea(Table table)
        {
            // Spans the data columns horizontally and vertically covers the part of the full
            // bounds not taken by the data height, the header band when data sits at the bottom.
            var searchRectangle = new RectangleF(table.GetDataBounds().Left, table.GetFullBounds().Top, 
                table.GetDataBounds().Width, table.GetFullBounds().Height - table.GetDataBounds().Height);

            return FindYearsInRectangle(table, searchRectangle, false);
        }

        private List<YearLocation> FindYearsAboveHeaderArea(Table table)
        {
            var height = table.Cells[0].Rectangle.Height; // get first cell height

            var searchArea = new RectangleF(table.GetDataBounds().Left, table.GetFullBounds().Top,
                table.GetDataBounds().Width, height);

            var offSize = 8;

            // Grows the area upward one first-cell height at a time for up to seven heights and
            // returns the first non-empty result. Example: height 10, top 100 tries 90–100, then
            // 80–100, up to 30–100.
            for (int i = 1; i < offSize; i++)
            {
                var searchRectangle = new RectangleF(searchArea.Left, searchArea.Top - i * height, searchArea.Width, i * height);

                var yearLocations = FindYearsInRectangle(table, searchRectangle, false);

                if (yearLocations.Any())
                {
                    return yearLocations;
                }
            }

            return new List<YearLocation>();
        }

        /// <summary>
        /// Picks the first column, in Columns order, whose smallest cell right edge lies right of
        /// the rectangle's centre; a centre beyond every column maps to the last column.
        /// </summary>
        private int GetColumnForRectangle(Table table, RectangleF rectangle)
        {
            var column = table.Columns
                .FirstOrDefault(col => col.Cells.Min(cell => cell.Rectangle.Right) > rectangle.MiddleX());

            return column?.Index ?? table.Columns.Last().Index;
        }

        private int GetRowForRectangle(Table table, RectangleF rectangle)
        {
            // Same rule vertically: the first row whose smallest cell bottom lies below the
            // rectangle's centre, otherwise the last row.
            var row = table.Rows
                .FirstOrDefault(col => col.Cells.Min(cell => cell.Rectangle.Bottom) > rectangle.MiddleY());

            return row?.Index ?? table.Rows.Last().Index;
        }
    }
}
