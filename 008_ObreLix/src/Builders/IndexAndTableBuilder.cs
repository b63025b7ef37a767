/*
 * Turns a document into a MultiIndexCollection holding one IndexCollection, built either from
 * words parsed out of its PDF bytes or from pages already read by Azure. Both overloads mark the
 * document as indexing, build a list of post-processors whose order differs by source, run
 * IndexProcessor with the two cultures, set the OCR state and mark the document indexed.
 * Cancellation is checked during and after indexing and yields null instead of a result, while
 * other exceptions propagate. The finally block clears IsIndexing and lowers the in-progress
 * counter whatever the outcome.
 */
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using IxdeLia.Pdf.Parser;
using IxdeLia.Pdf.Parser.Models;
using QualeZo.Indexes;
using QualeZo.Indexes.PostProcessors;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Services;
using QualeZo.Utils;
using ObreLix.Builders.PostProcessor;
using ObreLix.Services.Logging;
using Microsoft.FeatureManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObreLix.Builders
{
    public class IndexAndTableBuilder : IIndexBuilder
    {

        /// <summary>
        /// Number of IndexDocument calls in progress on this instance, changed through Interlocked
        /// so overlapping calls keep it consistent.
        /// </summary>
        private int isIndexingCount;
        private readonly ITableAnalysisService tableAnalysisService;
        private readonly ILogger logger;
        private readonly IFeatureManager featureManager;


        public IndexAndTableBuilder(ITableAnalysisService tableAnalysisService, ILogger logger, IFeatureManager featureManager)
        {
            this.tableAnalysisService = tableAnalysisService;
            this.logger = logger;
            this.featureManager = featureManager;
        }
        /// <summary>
        /// Parses the PDF from base64Content when given, otherwise from the document's cached
        /// stream; invalid base64 throws a FormatException, which is not caught here.
        /// </summary>
        public MultiIndexCollection IndexDocument(Document document, System.Globalization.CultureInfo writeCulture, System.Globalization.CultureInfo userCulture, System.Threading.CancellationToken cancellationToken, string base64Content = null)
        {
            var multiIndexCollection = new MultiIndexCollection();
            List<IndexablePage> pages = new();

            try
            {
                Interlocked.Increment(ref isIndexingCount);
                document.IsIndexing = true;

                // Both the stream and the parser are disposed when parsing ends and before
                // indexing starts, so the pages keep only converted word lists.
                using (Stream stream = base64Content != null ? new MemoryStream(Convert.FromBase64String(base64Content)) : document.GetCachedStream())
                using (var pdf = new PdfParser(stream))
                {
                    foreach (var parsedPdfPage in pdf.EnumerateWordsByPage())
                    {
                        // Checked once per page, so a cancelled run stops between pages and
                        // returns null.
                        cancellationToken.ThrowIfCancellationRequested();
                        List<IxdeLia.Index.Processor.Interfaces.IPdfWord> pdfWords = parsedPdfPage.Words.Select(PdfUtils.ConvertPdfWordToIndexableWord).ToList<IxdeLia.Index.Processor.Interfaces.IPdfWord>();

                        // Pages are collected in the order the parser yields them.
                        pages.Add(new IndexablePage(parsedPdfPage.PageNumber, pdfWords, parsedPdfPage.Rotate, parsedPdfPage.Width, parsedPdfPage.Height));
                    }
                }

                // Table analysis is listed before hyphen handling here, the reverse of the non-OCR
                // order in the Azure overload.
                List<IIndexPostProcessor> postProcessors = new List<IIndexPostProcessor>()
                {
                    new TableAnalysisPostProcessor(document, this.tableAnalysisService),
                    new HyphenIndexPostProcessor(document as IDocument),
                };

                // The overlapping-amount step is appended last, and only when its feature flag is
                // on; the flag is read synchronously by waiting on the task.
                if (featureManager.IsEnabledAsync("OverlappingAmountPostProcessor").Result)
                {
                    postProcessors.Add(new OverlappingAmountPostProcessor(document));
                }

                logger.Log(new LogEntry(LoggingEventType.Information, "Indexing started"));
                IndexCollection indexCollection = new IndexProcessor(writeCulture, userCulture)
                .WithPostProcessors(postProcessors)
                .IndexDocument(document as IxdeLia.Index.Processor.Interfaces.IDocument, (IEnumerable<IxdeLia.Index.Processor.Interfaces.IPage>)pages);
                // A cancellation arriving after indexing still discards the finished result and
                // leaves IsIndexed false.
                cancellationToken.ThrowIfCancellationRequested();
                logger.Log(new LogEntry(LoggingEventType.Information, "Indexing done"));

                // Any indexed content marks the document as externally OCRed; an empty index marks
                // it as having no text.
                if (indexCollection.IsNotEmpty())
                {
                    document.OCRState = DocumentOCRState.ExternalOcr;
                }
                else
                {
                    document.OCRState = DocumentOCRState.NoText;
                }

                multiIndexCollection.Add(document as IDocument, indexCollection);
                document.IsIndexed = true;
                return multiIndexCollection;
            }
            catch (OperationCanceledException)
            {
                // Cancellation surfaces only as a null result, not as an exception to the caller.
                return null;
            }
            finally
            {
                // Success has already cleared it through IsIndexed; a cancelled or failed run must too.
                document.IsIndexing = false;
                _ = Interlocked.Decrement(ref this.isIndexingCount);
            }
        }

        /// <summary>
        /// Indexes pages already read by Azure; azureOCR chooses between the Azure table mapper
        /// with table filtering and the local table analysis.
        /// </summary>
        public MultiIndexCollection IndexDocument(Document document, List<IxdeLia.Index.Processor.Interfaces.IAzurePage> azurePages, bool azureOCR, System.Globalization.CultureInfo writeCulture, System.Globalization.CultureInfo userCulture, System.Threading.CancellationToken cancellationToken)
        {
            var multiIndexCollection = new MultiIndexCollection();

            try
            {
                Interlocked.Increment(ref isIndexingCount);

                if (multiIndexCollection.ContainsKey(document as IDocument))
                {
                    multiIndexCollection.Remove(document as IDocument);
                }

                document.IsIndexing = true;

                cancellationToken.ThrowIfCancellationRequested();
                List<IIndexPostProcessor> postProcessors = new();
                if (azureOCR)
                {
                    // Pages are cast to IAzureDIPage, and ToList throws an InvalidCastException if
                    // any page is not one.
                    postProcessors.AddRange(new List<IIndexPostProcessor>() {
                    new AzureTableMapperPostprocessor(document, azurePages.Cast<IxdeLia.Index.Processor.Interfaces.IAzureDIPage>().ToList(), tableAnalysisService, featureManager),
                    new HyphenIndexPostProcessor(document as IDocument),
                    new TableFilteringPostProcessor(document as IDocument)
                    });
                }
                else
                {
                    postProcessors.AddRange(new List<IIndexPostProcessor>() {
                    new HyphenIndexPostProcessor(document as IDocument),
                    new TableAnalysisPostProcessor(document, tableAnalysisService)
                    });
                }

                if (featureManager.IsEnabledAsync("OverlappingAmountPostProcessor").Result)
                {
                    postProcessors.Add(new OverlappingAmountPostProcessor(document));
                }

                logger.Log(new LogEntry(LoggingEventType.Information, "Indexing started"));
                IndexCollection indexCollection = new IndexProcessor(writeCulture, userCulture)
                .WithPostProcessors(postProcessors)
                .IndexDocument(document as IxdeLia.Index.Processor.Interfaces.IDocument, azurePages);
                cancellationToken.ThrowIfCancellationRequested();
                logger.Log(new LogEntry(LoggingEventType.Information, "Indexing done"));

                multiIndexCollection.Add(document as IDocument, indexCollection);

                // Unlike the PDF overload, this sets the same OCR state whether or not the index
                // is empty.
                document.OCRState = DocumentOCRState.IxdeLiaOcr;
                document.IsIndexed = true;
                return multiIndexCollection;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            finally
            {
                // Success has already cleared it through IsIndexed; a cancelled or failed run must too.
                document.IsIndexing = false;
                _ = Interlocked.Decrement(ref this.isIndexingCount);
            }
        }
    }
}
