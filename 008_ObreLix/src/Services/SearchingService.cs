using IxdeLia.Index.Processor.Search;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Resources;
using QualeZo.Utils;
using ObreLix.Models.DataStorage;
using ObreLix.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ObreLix.Services
{
    /// <summary>
    /// Service for searching contents in a document.
    /// </summary>
    public class SearchingService
    {
        private readonly IPribevioDocument document;
        private readonly SearchService service;
        private readonly ILogger logger;

        public List<SearchResult> SearchResults { get; set; }
        private Dictionary<IxdeLia.Index.Processor.Interfaces.IDocument,
        IxdeLia.Index.Processor.Models.IndexCollection> indexes;
        private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        private string SearchText;

        private const int searchListSizeIncrement = 100; //Size of the no. search results to display and increment in each "Load more search results" operation.
        private int searchListSize = searchListSizeIncrement; //Max size of the no. search results to display,can be incremented in "Load more search results" operation.
        //Each character allowed by Arial font in Searchbox is,on average, 12.5 pixels wide (including letter and whitespace).Max search bar width  = 340px.
        //340px/12 is about 28 character when using all Capital letters,but most documents will contain a mixture of upper and lowercase letters,so use 25 as a middle ground.
        private const int MAX_SEARCH_CHARACTER_LENGTH = 25;

        public SearchingService(IPribevioDocument _document, ILogger _logger)
        {
            service = new SearchService();
            SearchResults = new List<SearchResult>();
            document = _document;
            logger = _logger;

            if (document?.Indexes != null)
            {
                indexes = new Dictionary<IxdeLia.Index.Processor.Interfaces.IDocument,
                                IxdeLia.Index.Processor.Models.IndexCollection>();
                indexes[document] = document?.Indexes;
            }
        }
        /// <summary>
        /// Async call to search the entire document contents for a word or phrase
        /// and display the search results.
        /// </summary>
        /// <returns>The no. of search result as string</returns>
        public async Task<(string resultCount, bool showMore)> LoadMore()
        {
            // Passes no text, so the search reuses the last SearchText and only the displayed page
            // size grows.
            var searchResults = await this.SearchAllText();
            var (resultCount, showMore) = this.ShowSearchResultsPopup(searchResults, true);
            return (resultCount, showMore);
        }

        /// <summary>
        /// Search called when user presses Enter while in the searchbox in the search popup.
        /// </summary>
        /// <param name="text">Text to be found</param>
        public async Task<(string resultCount, bool showMore)> StartSearch(string text)
        {
            string resultCount = string.Empty;
            bool showMore = false;

            try
            {
                SearchText = text;
                // A new search starts the visible list again at one page (100), so an earlier
                // "load more" does not carry over.
                searchListSize = searchListSizeIncrement;
                // Blank text or the hint text itself returns a null count, which is how the caller
                // knows no search was run.
                if (string.IsNullOrEmpty(SearchText?.Trim()) ||
                                        SearchText == Properties.Resources.Search_HintText)
                {
                    return (null, showMore);
                }

                var text1 = SearchText;
                var searchResults = await this.SearchAllText(text1);
                (resultCount, showMore) = this.ShowSearchResultsPopup(searchResults);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(StartSearch)}", ex));
            }

            return (resultCount, showMore);
        }

        private async Task<List<SearchResult>> SearchAllText(string text = null)
        {
            var highlightList = new List<SearchSnip>();
            List<SearchResult> searchResults = new List<SearchResult>();

            try
            {
                if (text == null)
                    text = SearchText;

                // The index search is handed to the dispatcher and waited on from a pool thread,
                // so it runs on the UI thread while this method still returns a Task.
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            // Without a document or indexes the list stays empty and the popup
                            // reports no results.
                            if (document != null && document.Indexes != null)
                            {
                                // The search reads the SearchText field, not the text argument;
                                // they only differ if SearchText changes while the search is
                                // queued.
                                searchResults = service.SearchForAllMatches(SearchText,
                                    document,
                                    new List<IxdeLia.Index.Processor.Interfaces.IDocument>()
                                    { document },
                                    indexes, new NaturalStringComparer(),
                                    document.UserCulture ?? System.Globalization.CultureInfo.CurrentCulture,
                                    CancellationTokenSource.Token);

                                // A match whose text equals the file name is dropped, so the
                                // document's own name never shows as a hit.
                                searchResults.RemoveAll(searchResult => searchResult.Text == document.FileName);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }).Wait();

                }, CancellationTokenSource.Token).ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(SearchAllText)}", ex));
            }

            return searchResults;
        }

        /// <summary>
        /// Rebuilds SearchResults from scratch on every call; a load more re-trims and re-adds the
        /// first searchListSize items instead of appending.
        /// </summary>
        private (string resultCount, bool showMore) ShowSearchResultsPopup(List<SearchResult> searchResults, bool callFromLoadMore = false)
        {
            SearchResults.Clear();
            bool showMore = false;
            string resultCount;

            if (searchResults != null)
            {
                if (callFromLoadMore)
                {
                    // The size grows by 100 for each load more, so the second press shows up to
                    // 300.
                    searchListSize += searchListSizeIncrement;
                }

                //Limit the number of search results displayed if needed
                int currentListSize = Math.Min(searchListSize, searchResults.Count);
                foreach (var searchResult in searchResults)
                {
                    //Trim a long search result text before displaying
                    var searchResultText = searchResult.Text ?? "";

                    // For example a 40-character match becomes its first 25 characters, trimmed,
                    // followed by "...".
                    searchResultText = searchResultText.Length > MAX_SEARCH_CHARACTER_LENGTH
                        ? searchResultText.Substring(0, MAX_SEARCH_CHARACTER_LENGTH).Trim() + "..."
                        : searchResultText;

                    //if text is empty use '[no text]' so that the search result is always visible
                    if (string.IsNullOrEmpty(searchResultText))
                    {
                        searchResultText = "[no text]";
                    }

                    //Mark the search text result with double && so that the value is displayed on screen instead of being treated as a mnemonic
                    searchResultText = searchResultText.Replace("&", "&&");
                    // The trimmed text is written back into the result object, so the caller's
                    // list is changed too.
                    searchResult.Text = searchResultText;

                    SearchResults.Add(searchResult);
                    if (SearchResults.Count == currentListSize)
                        break;
                }

                // showMore is also set when the total is an exact multiple of 100, e.g. 200
                // results with 200 shown, which may mean the search itself capped its output.
                if (((searchResults.Count != 0) && (searchResults.Count % searchListSizeIncrement == 0))
                    || searchListSize < searchResults.Count)
                {
                    showMore = true;
                }
            }

            // The count reported is the total number of matches, not how many are shown.
            if (SearchResults.Count == 0)
                resultCount = $"{CoreResources.DocumentViewerNoSearchResult} {SearchText}";
            else
                resultCount = $"{searchResults.Count} {CoreResources.DocumentViewerSearchResultFound}";

            return (resultCount, showMore);
        }
    }
}
