/*
 * Wraps another ITableDetectionService and, after it returns the tables per page, labels each
 * table's columns with the location of their header words. Headers are requested without the
 * uniqueness filter so repeated words still count, each word goes to its nearest column, and a
 * column's words are merged into one rectangle set as its LabelRectangle.
 */
using System.Collections.Generic;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Utils;
using System.Linq;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.TableDetection
{
    public class TableWithHeadersDetectionService : ITableDetectionService
    {
        private readonly ITableDetectionService tableDetectionService;
        private readonly TableHeaderDetectionService headerDetectionService;

        public TableWithHeadersDetectionService(ITableDetectionService  tableDetectionService, TableHeaderDetectionService headerDetectionService)
        {
            this.tableDetectionService = tableDetectionService;
            this.headerDetectionService = headerDetectionService;
        }

        public void AssignHeadersForTables(List<Table> tables)
        {
            foreach (var table in tables)
            {
                AssignHeadersForTable(table, tables);
            }
        }

        private void AssignHeadersForTable(Table table, List<Table> allTables)
        {
            // One list per column, indexed the same as table.Columns.
            var headersByColumn = new List<IndexValue<string>>[table.Columns.Count];
            for (int i = 0; i < headersByColumn.Length; i++)
                headersByColumn[i] = new List<IndexValue<string>>();

            // A table with no columns gets no headers, since CoversEnoughColumns needs two
            // distinct columns, so a -1 index never reaches headersByColumn.
            var headers = headerDetectionService.TryGetTableHeaders(table, allTables, false);
            foreach (var header in headers)
            {
                var colIndex = headerDetectionService.FindNearestColumn(table, header);
                headersByColumn[colIndex].Add(header);
            }

            AssignLabelsForColumns(table, headersByColumn);
        }

        private void AssignLabelsForColumns(Table table, List<IndexValue<string>>[] headersByColumn)
        {
            for (int i = 0; i < headersByColumn.Length; i++)
            {
                var headers = headersByColumn[i];
                // Columns without header words keep their existing LabelRectangle.
                if (headers.Count == 0)
                    continue;

                table.Columns[i].LabelRectangle = RectangleFUtils.Union(headers.Select(h => h.Rectangle));
            }
        }

        public Dictionary<int, List<Table>> FindTables(IndexForPage<decimal>[] documentAmounts, IndexForPage<string>[] documentStrings)
        {
            // Tables are labelled in place, and the inner service's dictionary is returned as-is.
            var tablesPerPage = tableDetectionService.FindTables(documentAmounts, documentStrings);

            foreach (var tableList in tablesPerPage.Values)
            {
                AssignHeadersForTables(tableList);
            }

            return tablesPerPage;
        }
    }
}
