/*
 * Builds word indexes for a document and keeps them in a list of cache providers. There are two
 * ways in: one parses a PDF's words page by page, the other takes pages already read by OCR. Both
 * IndexDocument overloads mark the document as indexing, run an IndexProcessor with a chosen
 * post-processor list, set the OCR state and IsIndexed, and return a collection keyed by the
 * document, or null when cancelled. Only the PDF path looks in the caches first; a hit is copied
 * to every other cache and returned without parsing. Results are serialized once and handed to the
 * caches, and cache errors are logged rather than thrown.
 */
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using IxdeLia.Pdf.Parser;
using QualeZo;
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
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObreLix.Builders
{
    public class IndexBuilder : IIndexBuilder
    {
        /// <summary>
        /// Number of IndexDocument calls in progress on this instance. Interlocked keeps the count
        /// right when calls overlap on several threads. Every increment is matched by the decrement
        /// in finally, including early cache returns, cancellations and exceptions.
        /// </summary>
        private int isIndexingCount = 0;
        /// <summary>
        /// Callers fill this after construction, and an empty list turns off every cache lookup and
        /// store. Lookups try embedded-index providers first, while stores go to all providers in
        /// list order.
        /// </summary>
        public List<IIndexCacheProvider> Caches { get; } = new();

        private readonly ITableAnalysisService tableAnalysisService;
        private readonly ILogger logger;
        private readonly IFeatureManager featureManager;

        public IndexBuilder(ITableAnalysisService tableAnalysisService, ILogger logger, IFeatureManager featureManager)
        {
            this.tableAnalysisService = tableAnalysisService;
            this.logger = logger;
            this.featureManager = featureManager;
        }

        public MultiIndexCollection IndexDocument(Document document, CultureInfo writeCulture, CultureInfo userCulture,
            CancellationToken cancellationToken, string base64Content = null)
        {
            MultiIndexCollection indexesByDocument = new();
            List<IndexablePage> pages = new();
            try
            {
                Interlocked.Increment(ref isIndexingCount);
                // A non-empty cached index skips parsing altogether. In that case IsIndexing is
                // never set and IsIndexed is left as it was, while the OCR state comes from the
                // cache lookup.
                if (SetIndexFromCache(document, indexesByDocument))
                    return indexesByDocument;

                document.IsIndexing = true;

                // Base64 content takes precedence over the document's cached stream, and either
                // stream is disposed together with the parser. Invalid base64 throws
                // FormatException, which is not caught here and leaves through finally.
                using (Stream documentStream = base64Content != null
                    ? new MemoryStream(Convert.FromBase64String(base64Content))
                    : document.GetCachedStream())
                using (IxdeLia.Pdf.Parser.IPdfParser pdfParser = new PdfParser(documentStream))
                    foreach (var page in pdfParser.EnumerateWordsByPage())
                    {
                        // Cancellation is checked once per page, so a long document stops between
                        // pages; the resulting OperationCanceledException becomes a null return
                        // below.
                        cancellationToken.ThrowIfCancellationRequested();
                        List<IPdfWord> convertedPdfWordList = page.Words.Select(PdfUtils.ConvertPdfWordToIndexableWord).ToList<IPdfWord>();
                        pages.Add(new IndexablePage(page.PageNumber, convertedPdfWordList, page.Rotate, page.Width, page.Height));
                    }

                var postProcessors = new List<IIndexPostProcessor>
                {
                    new TableDetectionPostProcessor(document, tableAnalysisService, false),
                    new HyphenIndexPostProcessor(document),
                    new TableFilteringPostProcessor(document),
                };

                // The feature flag is read synchronously through Result. When it is on, the
                // overlapping-amount pass is appended after table filtering, whereas the OCR
                // overload places it before hyphen handling.
                if (featureManager.IsEnabledAsync("OverlappingAmountPostProcessor").Result)
                {
                    postProcessors.Add(new OverlappingAmountPostProcessor(document));
                }

                cancellationToken.ThrowIfCancellationRequested();
                // The list is passed with override_defaults set. A cancel that arrives while
                // processing runs is only noticed by the check that follows.
                IndexCollection indexes = new IndexProcessor(writeCulture, userCulture)
                    .WithPostProcessors(postProcessors, override_defaults: true)
                    .IndexDocument(document, pages);
                cancellationToken.ThrowIfCancellationRequested();

                // Only a non-empty result goes to the caches. An empty one is still stored as the
                // document's entry and marks it indexed, with NoText as OCR state, so callers get
                // an empty collection rather than null.
                if (indexes.IsNotEmpty())
                {
                    document.OCRState = QualeZo.Models.DocumentOCRState.ExternalOcr;
                    TryStoreIndexesInCaches(document, indexes);
                }
                else
                {
                    // We didn't get any useful results from the index
                    document.OCRState = QualeZo.Models.DocumentOCRState.NoText;
                }

                indexesByDocument.Add(document, indexes);
                document.IsIndexed = true;
                return indexesByDocument;
            }
            catch (OperationCanceledException) { return null; }
            // Success has already cleared it through IsIndexed; a cancelled or failed run must too.
            finally { document.IsIndexing = false; Interlocked.Decrement(ref isIndexingCount); }
        }

        /// <summary>
        /// Indexes pages that were already read by OCR, with no cache lookup, and records
        /// IxdeLiaOcr as the OCR state whatever the result is.
        /// </summary>
        public MultiIndexCollection IndexDocument(Document document, List<IAzurePage> azurePages, bool azureOCR,
            CultureInfo writeCulture, CultureInfo userCulture, CancellationToken cancellationToken)
        {
            MultiIndexCollection indexesByDocument = new();
            try
            {
                Interlocked.Increment(ref isIndexingCount);
                if (indexesByDocument.ContainsKey(document))
                    indexesByDocument.Remove(document);
                document.IsIndexing = true;
                var processors = new List<IIndexPostProcessor>();

                // With azureOCR set, every page must be an IAzureDIPage, because Cast throws
                // InvalidCastException otherwise. Without it, table detection runs with no table
                // analysis service.
                if (azureOCR)
                    processors.Add(new AzureTableMapperPostprocessor(document, azurePages.Cast<IAzureDIPage>().ToList(), tableAnalysisService, featureManager));
                else
                    processors.Add(new TableDetectionPostProcessor(document, null, true));

                if (featureManager.IsEnabledAsync("OverlappingAmountPostProcessor").Result)
                {
                    processors.Add(new OverlappingAmountPostProcessor(document));
                }

                processors.AddRange(new List<IIndexPostProcessor>
                {
                    new HyphenIndexPostProcessor(document),
                    new TableFilteringPostProcessor(document),
                });

                IndexCollection result = new IndexProcessor(writeCulture, userCulture)
                    .WithPostProcessors(processors, override_defaults: true)
                    .IndexDocument(document, azurePages);
                // Cancellation is checked only after processing here; a cancelled call throws at
                // this point and returns null before anything is cached.
                cancellationToken.ThrowIfCancellationRequested();

                // Unlike the PDF path, the result is stored even when empty, and it is flagged as
                // OCR-derived.
                if (Caches.Count > 0) TryStoreIndexesInCaches(document, result, true);
                indexesByDocument.Add(document, result);
                document.OCRState = QualeZo.Models.DocumentOCRState.IxdeLiaOcr;
                document.IsIndexed = true;
                return indexesByDocument;
            }
            catch (OperationCanceledException) { return null; }
            // Success has already cleared it through IsIndexed; a cancelled or failed run must too.
            finally { document.IsIndexing = false; Interlocked.Decrement(ref isIndexingCount); }
        }

        /// <summary>
        /// Looks the document up by checksum across the caches. On a non-empty hit it copies the
        /// index to every other provider before returning it. Returns null on a miss, on an empty
        /// hit, or on any exception, which is logged.
        /// </summary>
        public IndexCollection RetrieveMigrateIndexToOtherCaches(Document document)
        {
            try
            {
                string checksum = document.Checksum;
                IndexCollection indexes = RetrieveIndexFromCache(document, checksum, out var providerForFoundCache);
                if (indexes != null && indexes.IsNotEmpty())
                {
                    MigrateIndexToOtherCaches(document, checksum, indexes, providerForFoundCache);
                    return indexes;
                }
            }
            catch (Exception e)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "RetrieveMigrateIndexToOtherCaches", e));
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-empty index found, trying embedded-index providers before the rest
        /// and keeping list order within each group. The provider that had the hit is reported
        /// through providerForFoundCache so migration can skip it.
        /// </summary>
        private IndexCollection RetrieveIndexFromCache(Document document, string checksum, out IIndexCacheProvider providerForFoundCache)
        {
            providerForFoundCache = null;
            if (Caches != null && Caches.Count > 0)
            {
                var embedded = Caches.Where(c => c.IsEmbeddedIndex()).ToList();
                var various = Caches.Where(c => !c.IsEmbeddedIndex()).ToList();

                IndexCollection indexInCache = null;
                IndexCacheState cacheState = default;

                // A provider that throws is logged and skipped, and indexInCache keeps whatever
                // the provider before it returned.
                foreach (var cache in embedded.Concat(various))
                    try
                    {
                        indexInCache = cache.RetrieveIndex(document, checksum, out cacheState);
                        // An unreadable cache only flags the document, and the search goes on. A
                        // later readable hit resets the flag to false.
                        if (cacheState == IndexCacheState.UNREADABLE)
                        {
                            document.HasUnreadableIndexCache = true;
                        }
                        else if (indexInCache != null && indexInCache.IsNotEmpty())
                        {
                            document.HasUnreadableIndexCache = false;
                            // FROM_OCR maps to IxdeLiaOcr and any other readable state maps to
                            // ExternalOcr. Migration later reads this state back to choose the ocr
                            // flag for the copies.
                            document.OCRState = cacheState == IndexCacheState.FROM_OCR ? QualeZo.Models.DocumentOCRState.IxdeLiaOcr : QualeZo.Models.DocumentOCRState.ExternalOcr;
                            providerForFoundCache = cache;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Log(new LogEntry(LoggingEventType.Error, "IndexDocument->RetrieveExistingIndex", e));
                    }

                indexInCache?.DateIndex.FixDateIndexAfterCacheRetrieval(); // Repairs skewed dates that were previously stored in caches
                // With no hit, this is whatever the last attempted provider gave, possibly empty,
                // and providerForFoundCache stays null; callers accept only non-empty results.
                return indexInCache;
            }

            return null;
        }

        /// <summary>
        /// Serializes the index once and passes the same bytes, with the checksum, to every
        /// provider. ForEach stops at the first provider that throws, so later providers get
        /// nothing from this call; the exception is logged.
        /// </summary>
        private void TryStoreIndexesInCaches(Document document, IndexCollection indexes, bool ocr = false)
        {
            try
            {
                if (Caches.Count > 0 && indexes != null)
                {
                    string checksum = document.Checksum;
                    byte[] serializedIndex = new IndexForDocument(indexes).Serialize();
                    Caches.ForEach(c => c.StoreIndex(serializedIndex, document, checksum, ocr));
                }
            }
            catch (Exception e)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "TryStoreIndexesInCaches", e));
            }
        }

        /// <summary>
        /// Writes the index to every provider except the one it came from. Each store has its own
        /// try, so one failing provider does not stop the others. Nothing happens without an origin
        /// or when the index is empty.
        /// </summary>
        private void MigrateIndexToOtherCaches(Document document, string checksum, IndexCollection indexes, IIndexCacheProvider originCache)
        {
            try
            {
                if (originCache != null && indexes != null && indexes.IsNotEmpty())
                {
                    byte[] serializedIndex = new IndexForDocument(indexes).Serialize();
                    foreach (var provider in Caches.Where(c => c != originCache))
                        try
                        {
                            provider.StoreIndex(serializedIndex, document, checksum, document.OCRState == QualeZo.Models.DocumentOCRState.IxdeLiaOcr);
                        }
                        catch (Exception e)
                        {
                            logger.Log(new LogEntry(LoggingEventType.Error, "MigrateIndexToOtherCaches->provider.StoreIndex", e));
                        }
                }
            }
            catch (Exception e)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "MigrateIndexToOtherCaches", e));
            }
        }

        /// <summary>
        /// Adds the cached index as the document's entry and reports whether one was found; a false
        /// return leaves indexesByDocument untouched.
        /// </summary>
        private bool SetIndexFromCache(Document document, MultiIndexCollection indexesByDocument)
        {
            IndexCollection indexInCache = RetrieveMigrateIndexToOtherCaches(document);
            if (indexInCache != null && indexInCache.IsNotEmpty())
            {
                indexesByDocument.Add(document, indexInCache);

                return true;
            }

            return false;
        }
    }
}
