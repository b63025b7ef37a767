using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using System.Drawing;

namespace QualeZo.Services
{
    /// <summary>
    /// Finds tables from amount and string indexes, either across a whole document or page by page,
    /// with an optional amount filter for a single page. It then enriches the tables with headers
    /// and labels from the page's string index. Tables can also be merged by columns around
    /// blocking rectangles. CheckLocationForHeader looks for header candidates in a column between
    /// top and bottom while skipping headers already known.
    /// </summary>
    public interface ITableAnalysisService
    {
        List<Table> FindTables(IDictionary<decimal, List<IndexedLocation>> amountIndex, IDictionary<string, List<IndexedLocation>> stringIndex, HashSet<IndexedLocation> notInMainOrientation, Document document);
        List<Table> FindTables(IndexForPage<decimal>[] amountIndexByPage, IndexForPage<string>[] stringIndexByPage);
        List<Table> FindTablesOnPage(IndexForPage<decimal> amountIndexByPage, IndexForPage<string> stringIndexByPage, int pageNumber, TableAnalysisService.AmountFilter amountFilter = null);
        void MergeTablesByColumns(List<CellContainer> tables, List<RectangleF> blockingRects);
        /// <summary>
        /// Each Enrich call returns a bool and takes an isAzureDITable flag that defaults to false.
        /// </summary>
        bool EnrichTableWithHeadersAndLabels(Table table, IndexForPage<string> stringIndexForPage, bool isAzureDITable = false);
        bool EnrichTableWithHeaders(Table table, IndexForPage<string> stringIndexForPage, bool isAzureDITable = false);
        bool EnrichTableWithLabels(Table table, IndexForPage<string> stringIndexForPage, bool isAzureDITable = false);
        List<IndexValue<string>> CheckLocationForHeader(RowOrColumn column, IEnumerable<IndexValue<string>> oivs, float top, float bottom, List<IndexValue<string>> headersToSkip);
    }
}
