/*
 * Sorts the string index and the no-partials amount index by page, builds a table detection
 * pipeline from them, and assigns the resulting DocumentTables to the document. Header detection
 * wraps the base detector unless headers are turned off. Tables are recalculated, and they are
 * grouped when the pages-with-tables value exceeds 0.65.
 */
using System.Collections.Immutable;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Models.Documents;
using QualeZo.Services;
using QualeZo.Services.Columns;
using QualeZo.TableDetection;
using QualeZo.Utils;
using IxdeLia.Index.Processor;

namespace QualeZo.Indexes.PostProcessors
{
    public class TableDetectionPostProcessor : IIndexPostProcessor
    {
        private readonly IDocument document;
        private readonly bool includeHeadersToTables;
        private readonly ITableAnalysisService tableAnalysisService;

        public TableDetectionPostProcessor(IDocument document,
            ITableAnalysisService tableAnalysisService = null, bool includeHeadersToTables = true)
        {
            this.document = document;
            // When no analysis service is injected, a default one is built with a column analysis
            // service.
            this.tableAnalysisService =
                tableAnalysisService ?? new TableAnalysisService(new ColumnAnalysisService());
            this.includeHeadersToTables = includeHeadersToTables;
        }

        public void Process(IndexCollection indexCollectionForDocument)
        {
            var notInMainOrientation = indexCollectionForDocument.NotInMainOrientation;

            var sortedStringIndex =
                indexCollectionForDocument.StringIndex.Index.SortIndexByPage(notInMainOrientation, document);
            var sortedNumberIndex =
                indexCollectionForDocument.AmountIndex.NoPartialsIndex.SortIndexByPage(notInMainOrientation, document);

            var tableHeaderDetectionService =
                new TableHeaderDetectionService(sortedStringIndex, sortedNumberIndex);

            // Typed as the interface so the same variable can later hold the header-aware wrapper.
            var tableDetectionService = (ITableDetectionService)new TableDetectionService(tableAnalysisService);

            if (includeHeadersToTables)
            {
                tableDetectionService =
                    new TableWithHeadersDetectionService(tableDetectionService, tableHeaderDetectionService);
            }

            var documentTables = new DocumentTables(
                sortedStringIndex,
                sortedNumberIndex,
                tableDetectionService,
                tableHeaderDetectionService);

            documentTables.RecalculateTables();

            // Strictly greater: a value of 0.7 groups tables, exactly 0.65 does not.
            if (documentTables.GetPercentageOfPagesWithTables() > 0.65)
            {
                documentTables.GroupTables();
            }

            // Assigned last, after recalculation and any grouping, so later consumers such as the
            // hyphen processor see finished tables.
            document.DocumentTables = documentTables;
        }
    }
}
