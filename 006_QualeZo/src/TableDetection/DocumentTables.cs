/*
 * Keeps the tables a detection service finds on each page, drops small ones, and links tables on
 * neighbouring pages with similar headers into groups. RecalculateTables must run first to fill
 * Tables, and it clears the groups. GroupTables then builds groups from Tables, and GetGroupFor
 * and GetGroupsOnPages read them. Until GroupTables runs again, each table counts as its own
 * group.
 */
using QualeZo.Extensions;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.TableDetection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.TableDetection
{
    public class DocumentTables : IDocumentTables
    {
        private readonly IndexForPage<string>[] documentStrings;
        private readonly IndexForPage<decimal>[] documentAmounts;
        private readonly ITableDetectionService tableDetectionService;
        private readonly TableHeaderDetectionService headerDetectionService;
        /// <summary>
        /// Null until GroupTables runs, and reset to null by RecalculateTables.
        /// </summary>
        private List<List<Table>> groups;

        public Dictionary<int, List<Table>> Tables { get; private set;}

        public DocumentTables(IndexForPage<string>[] documentStrings, IndexForPage<decimal>[] documentAmounts, ITableDetectionService tableDetectionService, TableHeaderDetectionService headerDetectionService)
        {
            this.documentStrings = documentStrings;
            this.documentAmounts = documentAmounts;
            this.tableDetectionService = tableDetectionService;
            this.headerDetectionService = headerDetectionService;
        }

        public void RecalculateTables()
        {
            Dictionary<int , List<Table>> tables = tableDetectionService.FindTables(documentAmounts, documentStrings);
            Dictionary<int, List<Table>> refinedTables = new();
            foreach ((int pageNumber, List<Table> pageTables) in tables)
            {
                // Holds the tables that pass every check, not the ones dropped: at least 3 rows, 2
                // columns and 12 cells. A 3x4 table with 12 cells is kept, while a 4x2 table with
                // 8 cells fails on cells.
                List<Table> discardedTables = pageTables
                    .Where(table => table.Rows.Count >= 3)
                    .Where(table => table.Columns.Count >= 2)
                    .Where(table => table.Cells.Count >= 12)
                    .ToList();
                // Pages left with no passing table get no key, so Tables only lists pages that
                // hold tables.
                if (discardedTables.Count > 0)
                {
                    refinedTables[pageNumber] = discardedTables;
                }
            }
            Tables = refinedTables;
            // Groups built from the previous Tables would refer to tables no longer held.
            groups = null;
        }

        public void GroupTables()
        {
            // Needs Tables to be set first. Sorting by page and then by top edge puts tables that
            // could continue each other next to one another.
            IOrderedEnumerable<Table> tables = Tables
                .SelectMany(pageTables => pageTables.Value)
                .OrderBy(table => table.PageNumber)
                .ThenBy(t => t.GetFullBounds().Top);

            List<List<Table>> grouped = new();
            List<Table> FirstTableGroup = new();

            foreach (Table table in tables)
            {
                // A table joins the current group when BelongToSameGroup accepts it. Otherwise the
                // group is closed and a new one starts. With similar headers on pages 1, 2 and 4,
                // pages 1 and 2 form one group and page 4 starts another.
                if (FirstTableGroup.Any() && !BelongToSameGroup(table, FirstTableGroup))
                {
                    grouped.Add(FirstTableGroup);
                    FirstTableGroup = new List<Table>
                    {
                        table,
                    };
                    continue;
                }
                FirstTableGroup.Add(table);
            }

            // Adds the last open group. When Tables holds no tables, this adds one empty group.
            grouped.Add(FirstTableGroup);
            groups = grouped;
        }

        public float GetPercentageOfPagesWithTables()
        {
            // Counts distinct pages that hold a kept table. Tables on pages 1, 1 and 3 of a
            // 10-page document give 2 / 10 = 0.2.
            float tablesCount = Tables.SelectMany(pageTables => pageTables.Value).DistinctBy(table => table.PageNumber).Count();
            float totalPagesCount = documentStrings.Length;
            return tablesCount / totalPagesCount;
        }

        public List<Table> GetGroupFor(Table table)
        {
            if (groups == null)
            {
                return new List<Table> { table };
            }
            // Returns null for a table found in no group.
            return groups.FirstOrDefault(group => group.Contains(table));
        }

        public List<List<Table>> GetGroupsOnPages(int[] pages)
        {
            IEnumerable<List<Table>> tablesOnPages;
            // A null page list means every page in Tables.
            if (pages == null)
            {
                tablesOnPages = Tables.Select(pageTables => pageTables.Value).ToList();
            }
            else
            {
                tablesOnPages = Tables
                  .Where(pageTables => pages.Contains(pageTables.Key))
                  .Select(pageTables => pageTables.Value).ToList();
            }
            List<List<Table>> groupedTables = new List<List<Table>>();
            var retreivedTables = new List<Table>();
            foreach (var tables in tablesOnPages)
            {
                foreach (var table in tables.OrderBy(t => t.GetFullBounds().Top))
                {
                    var group = GetGroupFor(table);
                    // A group is added at the first of its tables that is reached. Its members are
                    // recorded so that later tables from the same group are skipped.
                    if (!group.Any(t => retreivedTables.Contains(t)))
                    {
                        groupedTables.Add(group);
                        retreivedTables.AddRange(group);
                    }
                }
            }
            return groupedTables;
        }

        private bool BelongToSameGroup(Table table, IEnumerable<Table> tableGroup)
        {
            if (table == null || !tableGroup.Any())
            {
                return false;
            }

            // Headers are compared only with the group's first table, with all kept tables passed
            // as context.
            return PagesWithinRange(table, tableGroup) && headerDetectionService.HeadersAreSimilar(table, tableGroup.First(), Tables.SelectMany(t => t.Value).ToList());
        }

        private bool PagesWithinRange(Table newTable, IEnumerable<Table> tables)
        {
            // Needs just one group member to lie on the same page or an adjacent one.
            return tables.Any(t => Math.Abs(t.PageNumber - newTable.PageNumber) <= 1);
        }
    }
}
