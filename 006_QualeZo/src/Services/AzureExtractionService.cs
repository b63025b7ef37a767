/*
 * Runs Azure Document Intelligence analysis over a list of documents and turns each result into
 * labelled snips with page coordinates. Both public entry points replace the shared static service
 * client, then hand the documents to at most MAX_AMOUNT_OF_WORKERS concurrent workers, each of
 * which calls ExtractDocument. ExtractDocument opens the document stream and gets an analysis
 * through GetExtractionResult, which checks the static cache first. It then converts that analysis
 * with ConvertResultToSnips, which walks the fields recursively and appends table snips. Results
 * are gathered in a ConcurrentBag, so the returned list follows no particular order.
 */
using Azure.AI.FormRecognizer.DocumentAnalysis;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.AzureDocumentIntelligence.Services;
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Models.Snips;
using QualeZo.Services.AzureTools;
using QualeZo.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services
{
    public static class AzureExtractionService
    {
        /// <summary>
        /// Results are cached by document id and file name for the process lifetime. A document
        /// analysed again reuses its earlier analysis.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AnalyzeResult> processedInvoicesResults = new ConcurrentDictionary<string, AnalyzeResult>();
        /// <summary>
        /// Caps concurrency in both entry points: Parallel.ForEach uses it as
        /// MaxDegreeOfParallelism, and the async path starts at most this many worker tasks.
        /// </summary>
        private static int MAX_AMOUNT_OF_WORKERS = 15;
        /// <summary>
        /// Replaced by each call to either entry point and read by GetExtractionResult, so every
        /// worker of a call uses the client built from that call's URL, key and token.
        /// </summary>
        private static IAzureDocumentIntelligenceService service;


        /// <summary>
        /// Blocks the calling thread until all documents are handled or the loop stops; a null
        /// document adds a null entry to the results.
        /// </summary>
        public static List<DocumentExtractions> ExtractValuesFromDocument(List<Document> documents, string apiKey, string azureUrl, ExtractModel extractModel, CancellationToken cancellationToken)
        {
            service = new AzureDocumentIntelligenceService(azureUrl, apiKey, cancellationToken);

            // Create a collection to hold a list of the results.
            // We use a ConcurrentBag because it is safe for multiple threads
            // to add items concurrently.
            var results = new ConcurrentBag<DocumentExtractions>();
            Exception ex = null;

            Parallel.ForEach(
                documents,
                new ParallelOptions { MaxDegreeOfParallelism = MAX_AMOUNT_OF_WORKERS },
                (document, loopState) =>
                {

                    try
                    {
                        // Cancellation is checked only before a document starts; it stops the loop
                        // without throwing, and the method returns whatever results were already
                        // added.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Break();
                            return;
                        }
                        
                        // On failure, .Result throws an AggregateException wrapping what
                        // ExtractDocument threw, so that wrapper is what gets captured and
                        // rethrown after the loop.
                        var extractionResult = ExtractDocument(document, extractModel).Result;

                        results.Add(extractionResult);
                    }
                    catch (Exception exception)
                    {
                        // Only the last failure recorded by any worker survives; Break stops new
                        // iterations, but iterations already running finish.
                        ex = exception;
                        loopState.Break();
                    }
                }
            );

            if (ex != null)
            {
                throw ex;
            }

            return results.ToList();
        }

        /// <summary>
        /// Non-blocking variant: the documents go into a shared bag that the worker tasks drain
        /// until it is empty.
        /// </summary>
        public static async Task<List<DocumentExtractions>> ExtractValuesFromDocumentAsync(List<Document> documents, string apiKey, string azureUrl, ExtractModel extractModel, CancellationToken cancellationToken)
        {
            service = new AzureDocumentIntelligenceService(azureUrl, apiKey, cancellationToken);

            // Create a collection to hold a list of the results.
            // We use a ConcurrentBag because it is safe for multiple threads
            // to add items concurrently.
            var results = new ConcurrentBag<DocumentExtractions>();

            // Convert the array into a concurrent bag to allow multiple worker access the array concurrently 
            var concurrentBag = new ConcurrentBag<Document>(documents);

            // For example, 4 documents start 4 tasks and 40 documents start 15, each task taking
            // documents until the bag is empty; an empty list starts no task and returns an empty
            // list.
            var taskAmountThreshold = Math.Min(MAX_AMOUNT_OF_WORKERS, concurrentBag.Count);

            Task[] tasks = new Task[taskAmountThreshold];

            for (var k = 0; k < taskAmountThreshold; k++)
            {
                tasks[k] = StartExtractDocumentTaskAsync(concurrentBag, results, extractModel, cancellationToken);
            }

            // If a worker throws, awaiting WhenAll rethrows once every task has finished; the
            // other workers keep draining the bag meanwhile.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            return results.ToList();
        }

        private static async Task StartExtractDocumentTaskAsync(
            ConcurrentBag<Document> documents, ConcurrentBag<DocumentExtractions> results, ExtractModel extractModel, CancellationToken token)
        {
            // TryTake can hand back null entries from the input list; ExtractDocument returns null
            // for them, and that null is added to results.
            while (documents.TryTake(out var document))
            {
                // On cancellation this worker stops and leaves untaken documents in the bag;
                // nothing is thrown, so the caller gets a partial list.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var extractionResult = await ExtractDocument(document, extractModel);
                results.Add(extractionResult);
            }
        }

        /// <summary>
        /// Most failures are logged and produce a DocumentExtractions with an empty snip
        /// dictionary. Only a quota or too-many-requests failure, carried as the InnerException of
        /// the caught exception, is rethrown after Task.Run completes.
        /// </summary>
        private static async Task<DocumentExtractions> ExtractDocument(Document document, ExtractModel extractModel)
        {
            Exception exception = null;

            if (document == null)
            {
                return null;
            }
            
            var returnValue = await Task.Run(async () =>
            {
                var snips = new Dictionary<string, List<AzureResultSnip>>();
                
                try
                {
                    using var documentStream = document.GetCachedStream();

                    // The cache key joins the document Guid and the file name with a pipe, so the
                    // same file under another Guid is analysed again.
                    var result = await GetExtractionResult(documentStream, $"{document.Guid}|{document.FileName}", extractModel);
                    snips = ConvertResultToSnips(result, document);
                }
                catch (Exception ex)
                {
                    // Only the inner exception is checked; one of these types thrown directly is
                    // logged but not rethrown.
                    if (ex.InnerException is QuotaExceededException)
                    {
                        exception = ex.InnerException;
                    }
                    else if (ex.InnerException is IxdeLia.AzureDocumentIntelligence.Models.Exceptions.TooManyRequestsException)
                    {
                        exception = ex.InnerException;
                    }
                    
                    CoreGlobals.Logger?.Error(nameof(ExtractDocument), ex);
                }
                
                return new DocumentExtractions(document, snips);
            }).ConfigureAwait(false);

            if (exception != null)
            {
                throw exception;
            }

            return returnValue;
        }

        private static async Task<AnalyzeResult> GetExtractionResult(Stream stream,string fileName, ExtractModel extractModel)
        {
            // Analyses when the key is missing or cached as null; two workers with the same key
            // can both miss and both analyse, and the later write is the one kept.
            if (!processedInvoicesResults.ContainsKey(fileName) || processedInvoicesResults[fileName] == null)
            {
                var analysis = await service.GetAnalyzeResultsAzureObject(stream, extractModel);
                processedInvoicesResults[fileName] = analysis;
            }

            return processedInvoicesResults[fileName];
        }

        private static Dictionary<string, List<AzureResultSnip>> ConvertResultToSnips(AnalyzeResult extractionResult, Document doc)
        {
            var snips = new Dictionary<string, List<AzureResultSnip>>();

            // Only the first analysed document's fields are read; each field name maps to the
            // snips found under it, which may be an empty list.
            foreach (var fields in extractionResult.Documents[0].Fields)
            {
                var listResults = GetSnipsForField(fields.Value, doc, fields.Key);
                snips.Add(fields.Key, listResults);
            }

            var tableConverter = new AzureTableConverter();
            var listObjResults = tableConverter.ExtractAzureResultTableSnips(extractionResult, doc);

            foreach (var tableSnip in listObjResults)
            {
                // TableFixingUtils reshapes the table cells before they are stored, and each table
                // becomes a one-snip list under its own key. Add throws if that key matches a
                // field name, and ExtractDocument logs this as a failure.
                tableSnip.Value.CellValues = TableFixingUtils.CorrectColumnsAndRows(tableSnip.Value.CellValues);
                snips.Add(tableSnip.Key, new List<AzureResultSnip>{ tableSnip.Value });
            }

            return snips;
        }

        /// <summary>
        /// Recurses through nested fields, building labels as it goes: a list field Items yields
        /// Items 1, Items 2, and a dictionary entry Amount under Items 1 yields Items 1 Amount.
        /// </summary>
        private static List<AzureResultSnip> GetSnipsForField(DocumentField field, Document doc, string label)
        {
            var listObjResults = new List<AzureResultSnip>();

            switch (field.FieldType)
            {
                // Case Tables
                case DocumentFieldType.List:

                    var listItems = field.Value.AsList();
                    for (var i = 0; i < listItems.Count; i++)
                    {
                        var listItem = listItems[i];

                        var itemLabel = $"{label} {i + 1}";

                        listObjResults.AddRange(GetSnipsForField(listItem, doc, itemLabel));
                    }

                    break;

                // Case column values from tables
                case DocumentFieldType.Dictionary:

                    var dictionaryEntry = field.Value.AsDictionary();

                    foreach (var entry in dictionaryEntry)
                    {
                        var nameColumn = label + " " + entry.Key;
                        listObjResults.AddRange(GetSnipsForField(entry.Value, doc, nameColumn));
                    }

                    break;

                default:
                    // Leaf fields without a bounding region produce no snip, since a snip needs a
                    // page and coordinates.
                    if (field.BoundingRegions.Count > 0)
                    {
                        listObjResults.Add(GetSnipForField(field, doc, label));
                    }

                    break;
            }

            return listObjResults;
        }

        private static AzureResultSnip GetSnipForField(DocumentField field, Document doc,string label)
        {
            // Only the first bounding region is used, so a field spanning several pages is placed
            // on its first page.
            var fieldPage = field.BoundingRegions[0].PageNumber;
            var pdfPoints = PdfUtils.GetPdfPoints(field.BoundingRegions[0].BoundingPolygon.ToList(), fieldPage, doc);
            var coordinates = PdfUtils.ConvertPointsToCoordinates(pdfPoints);

            return new AzureResultSnip(
                Guid.NewGuid(),
                doc.Guid,
                doc.FileName,
                string.Empty,
                fieldPage,
                coordinates.startX,
                coordinates.startY,
                coordinates.endX,
                coordinates.endY,
                label,
                field.Confidence
            )
            {
                Text = ParseFieldContent(field.Content)
            };
        }

        /// <summary>
        /// Strips surrounding colons from content that passes the StartsAndEndsWith check; null,
        /// empty or whitespace content is returned unchanged.
        /// </summary>
        private static string ParseFieldContent(string originalContent)
        {
            if (string.IsNullOrWhiteSpace(originalContent))
            {
                return originalContent;
            }

            if (!originalContent.StartsAndEndsWith(':'.ToString()))
            {
                return originalContent;
            }

            // Trim removes every leading and trailing colon, so ::x: becomes x.
            var parsedValue = originalContent.Trim(':');

            return parsedValue;
        }
    }
}
