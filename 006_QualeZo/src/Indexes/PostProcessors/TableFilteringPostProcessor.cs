/*
 * Rebuilds the document's tables as FilteredDocumentTables from the page-sorted string and
 * no-partials amount indexes, with header detection, and replaces document.DocumentTables. Unlike
 * the detection processor it passes the document itself, supplies no detection service and does no
 * grouping.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Models.Documents;
using QualeZo.TableDetection;
using QualeZo.Utils;
using IxdeLia.Index.Processor;

namespace QualeZo.Indexes.PostProcessors
{
    public class TableFilteringPostProcessor : IIndexPostProcessor
    {
        private readonly IDocument document;

        public TableFilteringPostProcessor(IDocument document)
        {
            this.document = document;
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

            var documentTables = new FilteredDocumentTables(
                document,
                sortedStringIndex,
                sortedNumberIndex,
                tableHeaderDetectionService);

            // Recalculated before assignment, so the document never holds tables that have not
            // been computed.
            documentTables.RecalculateTables();
            // Overwrites whatever tables were assigned to the document before.
            document.DocumentTables = documentTables;
        }
    }
}
