using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Globalization;

namespace QualeZo.Indexes
{
    /// <summary>
    /// Read access to the indexes, across all documents and for single documents.
    /// </summary>
    public interface IIndexStorage
    {
        /// <summary>
        /// index containing <amountvalue, locations <document id, pageindex> >
        /// </summary>
        IDictionary<decimal, List<IndexedLocation>> FullAmountIndex { get; }

        /// <summary>
        /// index containing <dateValue, locations <document id, pageindex> >
        /// </summary>
        IDictionary<DateTime, List<IndexedLocation>> FullDateIndex { get; }

        /// <summary>
        /// index containing <stringvalue, locations <document id, pageindex> >
        /// </summary>
        IDictionary<string, List<IndexedLocation>> FullStringIndex { get; }

        /// <summary>
        /// index containing <ibanvalue, locations <document id, pageindex> >
        /// </summary>
        IDictionary<string, List<IndexedLocation>> FullIbanIndex { get; }

        /// <summary>
        /// All the documents which currently have been indexed.
        /// </summary>
        IEnumerable<IDocument> IndexedDocuments { get; }

        /// <summary>
        /// Does the document have indexes
        /// </summary>
        /// <returns>True if there are any indexes.</returns>
        bool IsDocumentIndexed(IDocument document);

        /// <summary>
        /// Gets a clone of all the indexes.
        /// </summary>
        /// <returns>the indexes</returns>
        MultiIndexCollection GetAllIndexes();

        /// <summary>
        /// indexIfNeeded defaults to true, so callers that want a lookup without indexing must pass
        /// false.
        /// </summary>
        IndexCollection GetIndexCollection(IDocument document, bool indexIfNeeded = true);
        Dictionary<string, List<IndexedLocation>> GetStrings(IDocument document);
        HashSet<IndexedLocation> GetStringsNotInMainOrientation(IDocument document);
        Dictionary<decimal, List<IndexedLocation>> GetAmounts(IDocument document);
        /// <summary>
        /// Same as GetAmounts, but without partial amounts.
        /// </summary>
        Dictionary<decimal, List<IndexedLocation>> GetAmountsNoPartials(IDocument document);
        Dictionary<DateTime, List<IndexedLocation>> GetDates(IDocument document);
        Dictionary<string, List<IndexedLocation>> GetIbans(IDocument document);
    }

    /// <summary>
    /// Where a document's cached index came from, or that none is cached.
    /// </summary>
    public enum IndexCacheState
    {
        NOT_CACHED,
        FROM_PDF,
        FROM_OCR,
        UNREADABLE
    }

    /// <summary>
    /// A progress report, where Current counts up towards Total.
    /// </summary>
    public interface IProgress
    {
        string Title { get; set; }
        string Description { get; }
        int Current { get; set; }
        int Total { get; set; }

        /// <summary>
        /// Takes over values from another progress report.
        /// </summary>
        void UpdateProgress(IProgress progress);
        string CreateMessage();
    }

    /// <summary>
    /// Keeps the list of cache providers and reports the cache state of a document.
    /// </summary>
    public interface IIndexCacheStateProvider
    {
        bool IndexIsCached(Document doc, out IndexCacheState indexCacheState);
        void AddCache(IIndexCacheProvider cache);
        List<IIndexCacheProvider> GetCaches();
    }

    /// <summary>
    /// Combines index storage, indexing and cache state behind one contract.
    /// </summary>
    public interface IIndexController: IIndexStorage, IIndexDocuments, IIndexCacheStateProvider
    {
        CultureInfo UserCulture { get; }

        void ReindexDocument(Document document, CancellationToken token);
        void RecacheDocument(Document doc);
        /// <summary>
        /// removes the values from the indexes that are redacted
        /// </summary>
        void RedactIndexesForDocument(Document doc, IEnumerable<Snip> redactions);
        /// <summary>
        /// Applies an int-to-int mapping to the document's indexes.
        /// </summary>
        void ApplyDocumentMappingToIndexes(Document document, Dictionary<int, int> mapping);
        void MigrateIndexToOtherCaches(Document document);

        void WaitToIndexAllDocuments();

        Task EnqueueBackgroundIndexing(List<IDocument> documents, CancellationToken cancellationToken);
    }

    /// <summary>
    /// One place where serialized indexes are stored, keyed by document and checksum.
    /// </summary>
    public interface IIndexCacheProvider
    {
        /// <summary>
        /// Stores the data in the cache provider.
        /// </summary>
        /// <param name="serializedIndex">the serialized indexes</param>
        /// <param name="doc">the document</param>
        void StoreIndex(byte[] serializedIndex, Document doc, string checksum, bool ocr = false);

        /// <summary>
        /// Stores an index collection that has not been serialized. ocr defaults to false.
        /// </summary>
        void StoreIndex(IndexCollection indexes, Document doc, string checksum, bool ocr = false);

        /// <summary>
        /// Checks if this provider has a cache for the given document.
        /// </summary>
        /// <param name="doc">the document</param>
        /// <returns>true if this provider has a cache.</returns>
        bool ContainsIndex(Document doc, string checksum, out IndexCacheState indexCacheState);

        /// <summary>
        /// Retrieves the cached data for the given provider.
        /// </summary>
        /// <param name="doc">the document.</param>
        /// <param name="checksum">the pdf's checksum</param>
        /// <param name="indexCacheState">the state of the cache</param>
        /// <returns>the <i>clone</i> of the indexcollection, or NULL if no data is cached</returns>
        IndexCollection RetrieveIndex(Document doc, string checksum, out IndexCacheState indexCacheState);

        /// <summary>
        /// Marks the cache as embedded in the DSF. Embedded indexes cannot be overwritten when compacting the tied DSF from an unsaved to a safe state.
        /// </summary>
        bool IsEmbeddedIndex();
    }
}
