/*
 * Runs a text search across indexed documents and hands its results out in pages of
 * SEARCH_PAGE_SIZE, keeping the full result list between calls. SearchForAllMatches either starts
 * a new search, when the previous one has finished, or widens the visible slice by one page.
 * UpdateActiveSearchQuery and Reset clear the cached state so the next call searches again. Under
 * the new indexing system Documents limits which documents are searched, and it is also where each
 * result's Document is looked up when results become snips.
 */
using IxdeLia.Index.Processor.Search;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QualeZo.Metrics;
using IDocument = IxdeLia.Index.Processor.Interfaces.IDocument;

namespace QualeZo.Controllers
{
    public class SearchController
    {
        private readonly IMetricAggregator metricsAggregator;
        public string WorkbookId { get; set; }
        /// <summary>
        /// Starts empty and is replaced only when the constructor gets a non-null list or a caller
        /// sets it; ConvertSearchResultToSnip finds result documents here by reference.
        /// </summary>
        public List<Document> Documents { get; set; } = new List<Document>();
        public List<SearchSnip> ActiveSearchResults { get; private set; }
        public string ActiveSearchQuery { get; private set; }
        /// <summary>
        /// True means the next SearchForAllMatches call serves or starts a finished search; false
        /// means it pages further into ActiveSearchResults.
        /// </summary>
        public bool ActiveSearchIsFinished { get; private set; } = true;
        /// <summary>
        /// Number of SEARCH_PAGE_SIZE pages handed out so far; only Reset puts it back to 1.
        /// </summary>
        private int currentNumberOfPages = 1;
        private IIndexController indexController;
        private bool useNewIndexing;

        public SearchController(IMetricAggregator metricsAggregator, string text, IIndexController indexController, string workbookId, bool useNewIndexing, List<Document> documents = null)
        {
            this.metricsAggregator = metricsAggregator;
            this.indexController = indexController;
            this.useNewIndexing = useNewIndexing;
            WorkbookId = workbookId;
            ActiveSearchQuery = text;
            if (documents != null)
            {
                Documents = documents;
            }
        }

        public void Reset()
        {
            ActiveSearchResults = null;
            ActiveSearchQuery = "";
            ActiveSearchIsFinished = true;
            currentNumberOfPages = 1;
        }

        public void UpdateActiveSearchQuery(string text)
        {
            // The same text keeps the cached results and page count, so repeated calls with it
            // continue paging instead of searching again.
            if (ActiveSearchQuery != text)
            {
                Reset();
                ActiveSearchQuery = text;
            }
        }

        public static readonly int SEARCH_PAGE_SIZE = 100;

        public List<SearchSnip> SearchForAllMatches(Document currentDocument, CancellationToken? cancellationToken)
        {
            metricsAggregator?.Log(MetricType.SEARCH, 1, WorkbookId);
            // When the finished results are empty, the first file name is null, so a new search
            // runs unless the current document's file name is also null.
            if (ActiveSearchResults != null && ActiveSearchIsFinished)
            {
                // Search pad was closed and reopened, possibly for a different document.
                // Serve previous results in this case.
                if (currentDocument.FileName == ActiveSearchResults.FirstOrDefault()?.FileName)
                {
                    // The full cached list is returned here, not a page-sized slice of it.
                    return ActiveSearchResults;
                }
            }
            if (ActiveSearchIsFinished)
            {
                ActiveSearchResults = new List<SearchSnip>();

                if (!useNewIndexing)
                {
                    // The old system searches all indexed documents, so it blocks until indexing
                    // is complete before reading IndexedDocuments.
                    indexController.WaitToIndexAllDocuments();
                }

                // Register the indices.
                List<IDocument> workbookIndexedDocuments = new();
                var indices = new Dictionary<IDocument, IndexCollection>();
                foreach (QualeZo.Models.Documents.IDocument document in indexController.IndexedDocuments)
                {
                    var index = indexController.GetIndexCollection(document, false);

                    if (!useNewIndexing)
                    {
                        // The concept of "workbook documents" only exists in the new indexing system based on indexed Excel,
                        // it doesn't make sense for the old system so we search in all indexed documents.
                        indices[(IDocument)document] = index;
                    }
                    else if (index != null && Documents.Contains<QualeZo.Models.Documents.IDocument>(document))
                    {
                        // Only relevant for new indexing system.
                        indices[(IDocument)document] = index;
                        // Under new indexing only workbook documents with a non-null index are
                        // searched, and these form the document list passed on.
                        workbookIndexedDocuments.Add((IDocument)document);
                    }
                }

                SearchService searchService = new SearchService();
                List<SearchResult> results = null;

                if (useNewIndexing)
                {
                    results = searchService.SearchForAllMatches(
                        query: ActiveSearchQuery,
                        currentDocument: currentDocument,
                        indexedDocuments: workbookIndexedDocuments,
                        indices,
                        new NaturalStringComparer(),
                        indexController.UserCulture,
                        cancellationToken: cancellationToken);
                }
                else
                {
                    results = searchService.SearchForAllMatches(
                        query: ActiveSearchQuery,
                        currentDocument: currentDocument,
                        indexedDocuments: Documents.ToList<IDocument>(),
                        indices,
                        new NaturalStringComparer(),
                        indexController.UserCulture,
                        cancellationToken: cancellationToken);
                }

                // Results are converted once; later paging calls only slice this list.
                ActiveSearchResults = results.Select(ConvertSearchResultToSnip).ToList();
            }
            else // Continue existing search
            {
                // A call while a search is unfinished does not search again; it only widens the
                // returned slice by one page.
                currentNumberOfPages++;
            }

            // Example with 250 results: the first call returns 100 and stays unfinished, the
            // second returns 200, the third has 250 <= 300, returns all 250 and marks the search
            // finished.
            ActiveSearchIsFinished = ActiveSearchResults.Count <= currentNumberOfPages * SEARCH_PAGE_SIZE;
            return ActiveSearchResults.Take(Math.Min(currentNumberOfPages * SEARCH_PAGE_SIZE, ActiveSearchResults.Count)).ToList();
        }

        private SearchSnip ConvertSearchResultToSnip(SearchResult result)
        {
            // List.Find gives null when no item in Documents is the same object as
            // result.Document, so a null document is then passed to the snip.
            SearchSnip searchSnip = (SearchSnip)Snip.FromTopLeftRectangle(typeof(SearchSnip),
                Documents.Find(doc => (object)doc == result.Document), result.PageNumber, result.LocationRectangle);
            searchSnip.ExactMatch = result.ExactMatch;
            searchSnip.Text = result.Text;
            searchSnip.IndexType = result.IndexType;
            return searchSnip;
        }
    }
}
