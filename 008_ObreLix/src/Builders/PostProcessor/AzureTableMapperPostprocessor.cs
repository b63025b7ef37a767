/*
 * Builds table data for documents whose pages are IAzureDIPage instances. Process sorts strings,
 * non-partial amounts and dates by page. It then has AzureDocumentTables compute tables from
 * those, the pages and a header detector. With the EnableNewIndexBuilder flag off, the computed
 * tables are assigned to the document directly; with it on, SetTables decides. SetTables keeps the
 * computed tables when there are any and otherwise falls back to the table analysis service. It
 * then enriches every table on the document with headers and labels.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Indexes;
using QualeZo.Indexes.PostProcessors;
using QualeZo.Models.Documents;
using QualeZo.Services;
using QualeZo.TableDetection;
using QualeZo.Utils;
using Microsoft.FeatureManagement;
using System.Collections.Generic;
using System.Linq;
using IDocument = QualeZo.Models.Documents.IDocument;

namespace ObreLix.Builders.PostProcessor
{
    public class AzureTableMapperPostprocessor : IIndexPostProcessor
    {
        private readonly IDocument document;
        private readonly List<IAzureDIPage> pages;
        private readonly ITableAnalysisService tableAnalysisService;
        private readonly IFeatureManager featureManager;

        public AzureTableMapperPostprocessor(IDocument document, List<IAzureDIPage> pages, ITableAnalysisService tableAnalysisService, IFeatureManager featureManager)
        {
            this.document = document;
            this.pages = pages;
            this.tableAnalysisService = tableAnalysisService;
            this.featureManager = featureManager;
        }

        public void Process(IndexCollection indexCollectionForDocument)
        {
            // Amounts are taken from NoPartialsIndex, so partial amount matches take no part in
            // table building.
            IndexForPage<string>[] documentStrings = IndexUtils.SortIndexByPage(
                indexCollectionForDocument.StringIndex.Index, indexCollectionForDocument.NotInMainOrientation, document);
            IndexForPage<decimal>[] documentAmounts = IndexUtils.SortIndexByPage(
                indexCollectionForDocument.AmountIndex.NoPartialsIndex, indexCollectionForDocument.NotInMainOrientation, document);
            IndexForPage<System.DateTime>[] documentDates = IndexUtils.SortIndexByPage(
                indexCollectionForDocument.DateIndex.Index, indexCollectionForDocument.NotInMainOrientation, document);

            TableHeaderDetectionService headerDetectionService = new(documentStrings, documentAmounts);
            IDocumentTables documentTables = new AzureDocumentTables(documentStrings, documentAmounts, documentDates, pages, headerDetectionService);

            documentTables.RecalculateTables();
            if (featureManager.IsEnabledAsync("EnableNewIndexBuilder").Result)
            {
                SetTables(documentTables, documentStrings, documentAmounts);
            }
            else
            {
                document.DocumentTables = documentTables;
            }
        }

        private void SetTables(IDocumentTables documentTables, IndexForPage<string>[] documentStrings, IndexForPage<decimal>[] documentAmounts)
        {
            // Null and empty table sets both count as "no tables". In that case the computed set
            // is not assigned, and tables found by the service are added to the set the document
            // already holds, so that set and its Tables dictionary must already exist.
            if (documentTables.Tables is null || !documentTables.Tables.Any())
            {
                // Fall back to our own table detection when there are no tables
                var tables = tableAnalysisService.FindTables(documentAmounts, documentStrings);
                if (tables != null && tables.Any())
                {
                    foreach (var table in tables)
                    {
                        // Tables are grouped by page number: a page already present gets the table
                        // appended, and a new page gets a one-element list.
                        if (document.DocumentTables.Tables.ContainsKey(table.PageNumber))
                        {
                            document.DocumentTables.Tables[table.PageNumber].Add(table);
                        }
                        else
                        {
                            document.DocumentTables.Tables.Add(table.PageNumber, [table]);
                        }
                    }
                }
            }
            else
            {
                document.DocumentTables = documentTables;
            }
            // enrich tables with headers and labels
            if (document.DocumentTables?.Tables is not null && document.DocumentTables.Tables.Any())
            {
                foreach (var page in document.DocumentTables.Tables)
                {
                    foreach (var table in page.Value)
                    {
                        // The table's page number indexes documentStrings directly, so it must lie
                        // within that array.
                        tableAnalysisService.EnrichTableWithHeadersAndLabels(table, documentStrings[table.PageNumber], true);
                    }
                }
            }
        }
    }
}
