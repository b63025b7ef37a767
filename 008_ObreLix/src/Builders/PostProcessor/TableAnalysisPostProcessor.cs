/*
 * Replaces the document's tables with ones computed by PribevioDocumentTables. It sorts the string
 * index and the no-partials amount index by page and builds a header detector from both. It passes
 * these, with the table analysis service, to the table set, which is recalculated before being
 * assigned.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Services;
using QualeZo.TableDetection;
using QualeZo.Utils;

namespace ObreLix.Builders.PostProcessor
{
    public class TableAnalysisPostProcessor : IIndexPostProcessor
    {
        private readonly IDocument document;
        private readonly ITableAnalysisService tableAnalysisService;

        public TableAnalysisPostProcessor(IDocument document, ITableAnalysisService tableAnalysisService)
        {
            this.document = document;
            this.tableAnalysisService = tableAnalysisService;
        }

        public void Process(IndexCollection indexCollectionForDocument)
        {
            IndexForPage<string>[] documentStrings = IndexUtils.SortIndexByPage(indexCollectionForDocument.StringIndex.Index, indexCollectionForDocument.NotInMainOrientation, document);
            IndexForPage<decimal>[] documentAmounts = IndexUtils.SortIndexByPage(indexCollectionForDocument.AmountIndex.NoPartialsIndex, indexCollectionForDocument.NotInMainOrientation, document);
            TableHeaderDetectionService headerDetectionService = new(documentStrings, documentAmounts);

            var documentTables = new PribevioDocumentTables(documentStrings, documentAmounts, tableAnalysisService, headerDetectionService);
            documentTables.RecalculateTables();
            // The assignment replaces any tables an earlier post-processor set on the document.
            document.DocumentTables = documentTables;
        }
    }
}
