/*
 * Keeps an in-memory index collection per document, covering strings, amounts, dates and IBANs,
 * and fills it either from registered cache providers or by building it from the document's
 * content. IndexDocument asks the caches first. On a miss it parses the PDF's words page by page,
 * runs the index processor with table-detection and hyphen post-processors, writes the serialized
 * result to every cache and adds it to the collection. A non-empty cache hit is copied to the
 * other providers. OCR page results take their own path: they replace any earlier index and are
 * cached with the OCR flag. The isIndexingCount counter is raised and lowered around each indexing
 * call, and redaction and page remapping filter the stored locations in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.PostProcessors;
using IxdeLia.Pdf.Parser;
using QualeZo.Indexes.PostProcessors;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;

namespace QualeZo.Indexes
{
    public class IndexController : IIndexController, IIndexStorage, QualeZo.Interfaces.IIndexDocuments, IIndexCacheStateProvider
    {
        #region fields
        /// <summary>
        /// Passed to every TableDetectionPostProcessor built here, in both the PDF and the OCR
        /// path.
        /// </summary>
        private readonly bool includeHeadersToTables;
        /// <summary>
        /// When true, IndexDocument returns at once for a document that is already indexed or
        /// currently being indexed.
        /// </summary>
        private readonly bool useNewIndexerCodeToggle;
        /// <summary>
        /// When true, an empty index is still written to the caches, and IndexIsCached counts an
        /// empty non-null cached collection as a hit.
        /// </summary>
        private readonly bool cacheEmptyIndexes;
        /// <summary>
        /// Chooses the serializer in SerializeIndexes: IndexForDocumentFastSerializable when true,
        /// IndexForDocument otherwise.
        /// </summary>
        private readonly bool useCustomIndexFormatter;
        /// <summary>
        /// Registration order matters: IndexIsCached(doc) queries providers in this order, and
        /// RetrieveIndexFromCache keeps this order within its embedded-first grouping.
        /// </summary>
        private readonly List<IIndexCacheProvider> caches = new List<IIndexCacheProvider>();

        /// <summary>
        /// Counts running indexing calls and is changed only through Interlocked. IndexDocuments
        /// adds one for the batch, and each IndexDocument call adds one more, so during a batch the
        /// value can exceed 1.
        /// </summary>
        private int isIndexingCount;
        #endregion

        #region region properties & events
        public event EventHandler DocumentIndexingFinished;
        /// <summary>
        /// A count rather than a flag: any value above zero means indexing work is running.
        /// </summary>
        public int IsIndexing => isIndexingCount;
        public IDictionary<decimal, List<IxdeLia.Index.Processor.Models.IndexedLocation>> FullAmountIndex => indexesByDocument.AmountIndices;
        public IDictionary<DateTime, List<IxdeLia.Index.Processor.Models.IndexedLocation>> FullDateIndex => indexesByDocument.DateTimeIndices;
        public IDictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>> FullStringIndex => indexesByDocument.StringIndices;
        public IDictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>> FullIbanIndex => indexesByDocument.IbanIndices;
        public CultureInfo WriteCulture { get; private set; }
        public CultureInfo UserCulture { get; private set; }
        public IEnumerable<IDocument> IndexedDocuments => indexesByDocument?.Documents;
        #endregion

        protected MultiIndexCollection indexesByDocument { get; } = new MultiIndexCollection();

        /// <summary>
        /// Both cultures go to each IndexProcessor created by this class. The defaults are: headers
        /// included, no in-progress skip, empty indexes not cached, default serializer.
        /// </summary>
        public IndexController(CultureInfo writeCulture, CultureInfo userCulture, bool includeHeadersToTables = true, bool useNewIndexerCodeToggle = false, bool cacheEmptyIndexes = false, bool useCustomIndexFormatter = false)
        {
            WriteCulture = writeCulture;
            UserCulture = userCulture;
            this.includeHeadersToTables = includeHeadersToTables;
            this.useNewIndexerCodeToggle = useNewIndexerCodeToggle;
            this.cacheEmptyIndexes = cacheEmptyIndexes;
            this.useCustomIndexFormatter = useCustomIndexFormatter;
        }

        public void AddCache(IIndexCacheProvider cache)
        {
            // Nothing stops the same provider from being added twice, in which case it receives
            // every store twice.
            caches.Add(cache);
        }

        public List<IIndexCacheProvider> GetCaches()
        {
            // Returns the live list, so a caller changing it changes which providers later lookups
            // and stores use.
            return caches;
        }

        public MultiIndexCollection GetAllIndexes()
        {
            return indexesByDocument;
        }

        public IxdeLia.Index.Processor.Models.IndexCollection GetIndexCollection(IDocument document, bool indexIfNeeded = true)
        {
            // Returns null for a document that is not in the collection; no indexing is started
            // from here.
            return indexesByDocument.ContainsKey(document) ? indexesByDocument[document] : null;
        }

        public bool IsDocumentIndexed(IDocument document)
        {
            return indexesByDocument.ContainsKey(document);
        }

        public Dictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>> GetStrings(IDocument document)
        {
            // Same pattern in each getter below: a fresh empty collection when the document is not
            // indexed, but null when it is indexed and lacks that sub-index.
            if (!IsDocumentIndexed(document))
            {
                return new Dictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>>();
            }

            return indexesByDocument[document]?.StringIndex?.Index;
        }

        public Dictionary<decimal, List<IxdeLia.Index.Processor.Models.IndexedLocation>> GetAmounts(IDocument document)
        {
            if (!IsDocumentIndexed(document))
            {
                return new Dictionary<decimal, List<IxdeLia.Index.Processor.Models.IndexedLocation>>();
            }

            return indexesByDocument[document]?.AmountIndex?.Index;
        }

        public Dictionary<decimal, List<IxdeLia.Index.Processor.Models.IndexedLocation>> GetAmountsNoPartials(IDocument document)
        {
            if (!IsDocumentIndexed(document))
            {
                return new Dictionary<decimal, List<IxdeLia.Index.Processor.Models.IndexedLocation>>();
            }

            return indexesByDocument[document]?.AmountIndex?.NoPartialsIndex;
        }

        public HashSet<IxdeLia.Index.Processor.Models.IndexedLocation> GetStringsNotInMainOrientation(IDocument document)
        {
            if (!IsDocumentIndexed(document))
            {
                return new HashSet<IxdeLia.Index.Processor.Models.IndexedLocation>();
            }

            return indexesByDocument[document]?.NotInMainOrientation;
        }

        public Dictionary<DateTime, List<IxdeLia.Index.Processor.Models.IndexedLocation>> GetDates(IDocument document)
        {
            if (!IsDocumentIndexed(document))
            {
                return new Dictionary<DateTime, List<IxdeLia.Index.Processor.Models.IndexedLocation>>();
            }

            return indexesByDocument[document]?.DateIndex?.Index;
        }

        public Dictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>> GetIbans(IDocument document)
        {
            if (!IsDocumentIndexed(document))
            {
                return new Dictionary<string, List<IxdeLia.Index.Processor.Models.IndexedLocation>>();

            }

            return indexesByDocument[document]?.IbanIndex?.Index;
        }

        public void RemoveIndicesForDocuments(params Document[] documentsToRemove)
        {
            // A null argument is treated as no documents. Only the in-memory entry and the flag
            // are cleared; cached copies stay in the providers.
            foreach (var doc in documentsToRemove ?? Array.Empty<Document>())
            {
                doc.IsIndexed = false;
                indexesByDocument.Remove(doc);
            }
        }

        public void ReindexDocument(Document document, CancellationToken token)
        {
            // Because caches are left untouched, IndexDocument will load the same index back if
            // any provider holds one for the document's checksum; only a cache miss parses the PDF
            // again.
            RemoveIndicesForDocuments(document);
            IndexDocument(document, token);
        }

        public void IndexDocument(Document document, CancellationToken cancellationToken, string base64Content = null, IProgress progress = null)
        {
            // Records whether this call set IsIndexing, so the finally block clears only a flag it
            // set itself and never one owned by a concurrent call it returned early from.
            var startedIndexing = false;
            try
            {
                // Incremented inside the try so that the finally block balances it on every exit,
                // including the early return.
                Interlocked.Increment(ref isIndexingCount);

                // With the toggle off no such check is made, and a document that is already
                // indexed is processed again.
                if (useNewIndexerCodeToggle && (document.IsIndexed || document.IsIndexing))
                {
                    return;
                }
                else
                {
                    document.IsIndexing = true;
                    startedIndexing = true;
                }

                // On a hit, SetIndexFromCache has already added the collection, and
                // RetrieveIndexFromCache has already set OCRState.
                if (SetIndexFromCache(document))
                {
                    document.IsIndexed = true;
                    document.IndexingProgress.SetIsIndexed(true);
                }
                else
                {
                    var pages = new List<IndexablePage>();
                    // When base64Content is given, its decoded bytes replace the document's cached
                    // stream as the PDF source. The parser is disposed before the stream, and both
                    // are gone before indexing starts.
                    using (Stream stream = (base64Content != null) ? new MemoryStream(Convert.FromBase64String(base64Content)) : document.GetCachedStream())
                    {
                        using (IPdfParser parser = new PdfParser(stream))
                        {
                            foreach (var parsedPage in parser.EnumerateWordsByPage())
                            {
                                // Each parsed word is converted by PdfUtils into the IPdfWord form
                                // the processor reads; page number, rotation, width and height go
                                // to IndexablePage with it.
                                var indexableWords = parsedPage.Words.Select(PdfUtils.ConvertPdfWordToIndexableWord).ToList<IxdeLia.Index.Processor.Interfaces.IPdfWord>();
                                pages.Add(new IndexablePage(parsedPage.PageNumber, indexableWords, parsedPage.Rotate, parsedPage.Width, parsedPage.Height));
                            }
                        }
                    }

                    // The same processor and post-processor setup is used by IndexOcrResult, so
                    // PDF and OCR indexes are built alike.
                    IxdeLia.Index.Processor.Models.IndexCollection indexes = new IndexProcessor(WriteCulture, UserCulture).WithPostProcessors(new List<IIndexPostProcessor>()
                    {
                        new TableDetectionPostProcessor(document, null, this.includeHeadersToTables),
                        new HyphenIndexPostProcessor(document)
                    }, true).IndexDocument(document, pages);
                    // A non-empty result marks ExternalOcr and is cached. An empty one marks
                    // NoText and is cached only when cacheEmptyIndexes is set. Either way it is
                    // added and the document is marked indexed, so with the toggle on an empty
                    // document is not retried.
                    if (indexes.IsNotEmpty())
                    {
                        document.OCRState = DocumentOCRState.ExternalOcr;
                        TryStoreIndexesInCaches(document, indexes);
                    }
                    else
                    {
                        document.OCRState = DocumentOCRState.NoText;
                        if (this.cacheEmptyIndexes)
                            TryStoreIndexesInCaches(document, indexes);
                    }
                    indexesByDocument.Add(document, indexes);
                    document.IsIndexed = true;
                    document.IndexingProgress.SetIsIndexed(true);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // A cancellation is swallowed above, leaving the document unmarked; any other
                // exception reaches the caller after this block runs.
                if (startedIndexing)
                {
                    document.IsIndexing = false;
                }
                Interlocked.Decrement(ref isIndexingCount);
            }
        }

        public void IndexOcrResults(Dictionary<Document, List<IxdeLia.Index.Processor.Interfaces.IAzurePage>> documentPages, CancellationToken cancellationToken)
        {
            // Default options carry no token, so cancellation is checked only before each document
            // starts. Break stops new documents from starting, and a failure in one document is
            // logged without stopping the others.
            Parallel.ForEach(documentPages, new ParallelOptions(), (kvp, loopState) =>
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Break();
                    }
                    else
                    {
                        IndexOcrResult(kvp.Key, kvp.Value);
                    }
                }
                catch (Exception ex)
                {
                    CoreGlobals.Logger?.Error(nameof(IndexOcrResults), ex);
                }
            });
        }

        private void TryStoreIndexesInCaches(Document document, IxdeLia.Index.Processor.Models.IndexCollection indexes, bool ocr = false)
        {
            try
            {
                // A null collection is never stored. The collection is serialized once, and the
                // same bytes go to each provider with the document's checksum.
                if (caches.Count > 0 && indexes != null)
                {
                    string checksum = document.Checksum;
                    byte[] serializedIndex = SerializeIndexes(indexes);
                    // One try covers the whole loop, so an exception from one provider ends the
                    // loop and is logged; any later providers are not called.
                    caches.ForEach(delegate(IIndexCacheProvider c)
                    {
                        c.StoreIndex(serializedIndex, document, checksum, ocr);
                    });
                }
            }
            catch (Exception ex)
            {
                CoreGlobals.Logger?.Error(nameof(TryStoreIndexesInCaches), ex);
            }
        }

        private byte[] SerializeIndexes(IxdeLia.Index.Processor.Models.IndexCollection indexes)
        {
            if (!useCustomIndexFormatter)
            {
                IndexForDocument indexForDocument = new IndexForDocument(indexes);
                return indexForDocument.Serialize();
            }
            IndexForDocumentFastSerializable indexForDocumentFastSerializable = new IndexForDocumentFastSerializable(indexes);
            return indexForDocumentFastSerializable.Serialize();
        }

        public IxdeLia.Index.Processor.Models.IndexCollection RetrieveMigrateIndexToOtherCaches(Document document)
        {
            try
            {
                string checksum = document.Checksum;
                // The result must still pass IndexIsCached. For example, with cacheEmptyIndexes
                // off, an empty cached collection yields null here and the caller indexes the
                // document from scratch.
                IxdeLia.Index.Processor.Models.IndexCollection result = RetrieveIndexFromCache(document, checksum, out IIndexCacheProvider providerForFoundCache);
                if (IndexIsCached(result))
                {
                    MigrateIndexToOtherCaches(document, checksum, result, providerForFoundCache);
                    return result;
                }
            }
            catch (Exception ex)
            {
                CoreGlobals.Logger?.Error(nameof(RetrieveMigrateIndexToOtherCaches), ex);
            }
            return null;
        }

        public void MigrateIndexToOtherCaches(Document document)
        {
            // The retrieved collection is discarded; only the copying to other providers is
            // wanted.
            RetrieveMigrateIndexToOtherCaches(document);
        }

        public bool IndexIsCached(Document doc, out IndexCacheState indexCacheState)
        {
            indexCacheState = IndexCacheState.NOT_CACHED;
            if (caches != null)
            {
                try
                {
                    string checksum = doc.Checksum;
                    // Providers are queried in registration order and the loop stops at the first
                    // hit. indexCacheState is overwritten by each call, so on a miss it holds
                    // whatever the last queried provider reported, and NOT_CACHED only if no
                    // provider was asked.
                    foreach (IIndexCacheProvider cache in caches)
                    {
                        if (cache.ContainsIndex(doc, checksum, out indexCacheState))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoreGlobals.Logger.Error("IndexIsCached", ex);
                }
            }
            return false;
        }

        public void RecacheDocument(Document doc)
        {
            // Hands the document's current in-memory collection to the overload;
            // TryStoreIndexesInCaches does nothing if that collection is null.
            var indexesForDocument = indexesByDocument.Get(doc);
            RecacheDocument(doc, indexesForDocument);
        }

        public void RecacheDocument(Document doc, IxdeLia.Index.Processor.Models.IndexCollection indexesForDocument)
        {
            try
            {
                // The OCR flag is true only for IxdeLiaOcr. RetrieveIndexFromCache maps FROM_OCR
                // back to IxdeLiaOcr, so the document's origin survives a round trip through the
                // cache.
                TryStoreIndexesInCaches(doc, indexesForDocument, doc.OCRState == DocumentOCRState.IxdeLiaOcr);
            }
            catch (Exception ex)
            {
                CoreGlobals.Logger.Error("RecacheDocument", ex);
            }
        }

        public void RedactIndexesForDocument(Document doc, IEnumerable<Snip> redactions)
        {
            var indexesForDocument = indexesByDocument.Get(doc);
            // Keeps only locations that overlap no redaction on the same file and page, using a
            // 0.2 fraction. The filtered collection is then recached so that cached copies also
            // lose the redacted text.
            indexesForDocument.ApplyFilterToAllIndexes(location => !redactions.Any(redaction => location.OverlapsSnip(redaction, 0.2f)));
            RecacheDocument(doc, indexesForDocument);
        }

        public void ApplyDocumentMappingToIndexes(Document document, Dictionary<int, int> mapping)
        {
            if (indexesByDocument.ContainsKey(document))
            {
                // mapping sends an old page number to a new one. Locations on unmapped pages are
                // dropped and the rest are renumbered in place. The set remembers locations
                // already renumbered, in case the filter reaches the same location again. With
                // {1→2, 2→3}, a location on page 1 becomes 2; without the set, a second visit
                // would move it on to 3.
                HashSet<IxdeLia.Index.Processor.Models.IndexedLocation> movedIndexed = new HashSet<IxdeLia.Index.Processor.Models.IndexedLocation>();
                indexesByDocument[document].ApplyFilterToAllIndexes(delegate (IxdeLia.Index.Processor.Models.IndexedLocation il)
                {
                    if (movedIndexed.Contains(il))
                    {
                        return true;
                    }
                    if (!mapping.ContainsKey(il.PageNumber))
                    {
                        return false;
                    }
                    il.PageNumber = mapping[il.PageNumber];
                    movedIndexed.Add(il);
                    return true;
                });
            }
            else
            {
                CoreGlobals.Logger.Warn("ApplyDocumentMappingToIndexes: Document not present in IndexesByDocument.");
            }
        }

        public bool IndexDocuments(CancellationToken cancellationToken, IProgress progress, params Document[] documents)
        {
            Interlocked.Increment(ref isIndexingCount);
            try
            {
                var gcTaskComplete = false;

                // A background task runs a full collection, compacting the large object heap,
                // every five seconds while the batch runs. It is not awaited. It sees
                // gcTaskComplete on its next wake, up to five seconds later, then runs one last
                // collection and ends. A cancelled delay throws, and that is logged.
                Task.Run(async () =>
                {
                    try
                    {
                        while (!gcTaskComplete)
                        {
                            await Task.Delay(5000, cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();

                            SystemUtils.RunGC(compactLargeObjectHeap: true);
                        }

                        SystemUtils.RunGC(compactLargeObjectHeap: true);
                    }
                    catch (Exception e)
                    {
                        CoreGlobals.Logger?.Error("IndexDocuments->GCTask", e);
                    }
                }, cancellationToken);

                var options = new ParallelOptions { CancellationToken = cancellationToken };

                // With the token in options, a cancellation noticed by Parallel.ForEach throws
                // OperationCanceledException. The per-document catch does not cover that, so it
                // reaches the caller after the finally block; otherwise the method returns true.
                Parallel.ForEach(documents, options, (doc, loopstate) =>
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopstate.Break();
                        }
                        else
                        {
                            IndexDocument(doc, cancellationToken);

                            // Raised from worker threads once per document that was started,
                            // including cache hits and documents whose indexing swallowed a
                            // cancellation.
                            DocumentIndexingFinished?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    catch (Exception e)
                    {
                        CoreGlobals.Logger?.Error("IndexDocuments => Parallel.ForEach", e);
                    }
                });


                gcTaskComplete = true;

                return true;
            }
            finally
            {
                SystemUtils.RunGC(compactLargeObjectHeap: true);

                // Balances the increment made at the start of this method.
                Interlocked.Decrement(ref isIndexingCount);
            }
        }

        private IxdeLia.Index.Processor.Models.IndexCollection RetrieveIndexFromCache(Document document, string checksum, out IIndexCacheProvider providerForFoundCache)
        {
            providerForFoundCache = null;
            if (caches != null && caches.Count > 0)
            {
                // Embedded providers are queried before the others; each group keeps registration
                // order.
                List<IIndexCacheProvider> embeddedCaches = caches.Where((IIndexCacheProvider c) => c.IsEmbeddedIndex()).ToList();
                List<IIndexCacheProvider> list = caches.Where((IIndexCacheProvider c) => !c.IsEmbeddedIndex()).ToList();
                IxdeLia.Index.Processor.Models.IndexCollection indexCollection = null;
                foreach (IIndexCacheProvider cache in embeddedCaches.Concat(list))
                {
                    try
                    {

                        // indexCollection keeps the last value returned even when it is not a hit,
                        // so the returned collection can come from the last provider queried;
                        // callers check it again with IndexIsCached.
                        indexCollection = cache.RetrieveIndex(document, checksum, out IndexCacheState indexState);
                        if (indexState == IndexCacheState.UNREADABLE)
                        {
                            // The flag stays set if no later provider yields a hit; it is cleared
                            // only on a hit.
                            document.HasUnreadableIndexCache = true;
                            continue;
                        }
                        if (IndexIsCached(indexCollection))
                        {
                            document.HasUnreadableIndexCache = false;
                            document.OCRState = ((IndexCacheState.FROM_OCR == indexState) ? DocumentOCRState.IxdeLiaOcr : DocumentOCRState.ExternalOcr);
                            providerForFoundCache = cache;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        CoreGlobals.Logger.Error("IndexDocument->RetrieveExistingIndex", ex);
                    }
                }

                indexCollection?.DateIndex.FixDateIndexAfterCacheRetrieval();

                return indexCollection;
            }
            return null;
        }

        private void MigrateIndexToOtherCaches(Document document, string checksum, IxdeLia.Index.Processor.Models.IndexCollection indexes, IIndexCacheProvider originCache)
        {
            try
            {
                // Only non-empty collections are copied, even when cacheEmptyIndexes is on. Each
                // provider has its own try, so one failing store does not stop the rest.
                if (originCache != null && indexes != null && indexes.IsNotEmpty())
                {
                    // Add to the other caches.
                    foreach (IIndexCacheProvider cache in caches.Where((c) => c != originCache))
                    {
                        try
                        {
                            // OCRState was set by RetrieveIndexFromCache just before, so the OCR
                            // flag follows the origin that the source cache reported.
                            cache.StoreIndex(indexes, document, checksum, document.OCRState == DocumentOCRState.IxdeLiaOcr);
                        }
                        catch (Exception ex)
                        {
                            CoreGlobals.Logger.Error($"MigrateIndexToOtherCaches->provider.StoreIndex", ex);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                CoreGlobals.Logger.Error("MigrateIndexToOtherCaches", ex2);
            }
        }

        private bool SetIndexFromCache(Document document)
        {
            IxdeLia.Index.Processor.Models.IndexCollection indexFromCache = RetrieveMigrateIndexToOtherCaches(document);
            if (IndexIsCached(indexFromCache))
            {
                // Only adds the collection; the caller sets IsIndexed and the progress state.
                indexesByDocument.Add(document, indexFromCache);
                return true;
            }
            return false;
        }

        public void SetIndexFromAppdata(Document document, IxdeLia.Index.Processor.Models.IndexCollection indexesFromAppdata)
        {
            // Null or empty collections are ignored. Neither IsIndexed nor the caches are touched.
            if (indexesFromAppdata != null && indexesFromAppdata.IsNotEmpty())
            {
                indexesByDocument.Add(document, indexesFromAppdata);
            }
        }

        #region NotImplementedButInterfaceRequired

        public void WaitToIndexAllDocuments()
        {
            // These interface members only log a NotImplementedException; the progress getters
            // return null.
            CoreGlobals.Logger?.Error(nameof(WaitToIndexAllDocuments), new NotImplementedException());
        }

        public Task EnqueueBackgroundIndexing(List<IDocument> documents, CancellationToken cancellationToken)
        {
            CoreGlobals.Logger?.Error(nameof(EnqueueBackgroundIndexing), new NotImplementedException());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces any earlier index for the document with one built from OCR pages, and always
        /// marks the result as IxdeLia OCR.
        /// </summary>
        private void IndexOcrResult(Document document, List<IxdeLia.Index.Processor.Interfaces.IAzurePage> azurePages)
        {
            try
            {
                // Unlike IndexDocument, there is no in-progress skip here.
                document.IsIndexing = true;

                Interlocked.Increment(ref isIndexingCount);

                if (indexesByDocument.ContainsKey(document))
                {
                    indexesByDocument.Remove(document);
                }

                var indexes = new IndexProcessor(this.WriteCulture, this.UserCulture).WithPostProcessors(new List<IIndexPostProcessor>()
                {
                    new TableDetectionPostProcessor(document, null, this.includeHeadersToTables),
                    new HyphenIndexPostProcessor(document)
                }, true).IndexDocument(document, azurePages);
                // The OCR flag is stored with the collection. Even an empty result is cached,
                // since only null is refused, and the document is still marked IxdeLiaOcr rather
                // than NoText.
                if (caches.Count > 0)
                {
                    TryStoreIndexesInCaches(document, indexes, true);
                }

                indexesByDocument.Add(document, indexes);

                document.OCRState = DocumentOCRState.IxdeLiaOcr;
                document.IsIndexed = true;
                document.IndexingProgress.SetIsIndexed(true);
            }
            catch (OperationCanceledException)
            {
                // left empty intentionally
            }
            finally
            {
                Interlocked.Decrement(ref isIndexingCount);
            }
        }

        public void IndexDocumentNonBlocking(Document document, CancellationToken cancellationToken)
        {
            // Logs and returns without indexing anything.
            CoreGlobals.Logger?.Error(nameof(EnqueueBackgroundIndexing), new NotImplementedException());
        }

        public IProgress GetProgress()
        {
            CoreGlobals.Logger?.Error(nameof(GetProgress), new NotImplementedException());
            return null;
        }

        public IProgress GetPriorityProgress()
        {
            CoreGlobals.Logger?.Error(nameof(GetPriorityProgress), new NotImplementedException());
            return null;
        }

        #endregion
        
        private bool IndexIsCached(IxdeLia.Index.Processor.Models.IndexCollection indexesFromCache)
        {
            // Example: with cacheEmptyIndexes on, an empty non-null collection counts as cached;
            // with it off, the same collection does not, and the document is indexed anew.
            if (cacheEmptyIndexes)
                return indexesFromCache != null;
            return indexesFromCache != null && indexesFromCache.IsNotEmpty();
        }
    }
}
